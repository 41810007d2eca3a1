/*
 * Holds the choices for one packaging run as read-only values and defines the two payloads the job
 * sends through ReportProgress. ProgressInfoInit resets the form's bar to a step count, and each
 * ProgressInfo advances it by one step with a label.
 */
using System;

namespace WwiseProjectZipper
{
    public class PackageSettings
    {
        private string               m_projectPath;
        private string               m_zipPath;
        private bool                 m_bMakeMediaInfoFile;
        private bool                 m_bPackWavFiles;
        private bool                 m_bPackMidFiles;
        private bool                 m_bIncludeProfiler;

        public PackageSettings(string in_projectPath, string in_zipPath, bool in_bMakeMediaInfoFile, bool in_bPackWavFiles, bool in_bPackMidFiles, bool in_bIncludeProfiler)
        {
            // Trim removes every leading and trailing double quote, e.g. "\"C:\P\x.wproj\""
            // becomes C:\P\x.wproj; a null argument throws here.
            m_projectPath = in_projectPath.Trim("\"".ToCharArray());    // Remove quotes if there are any
            m_zipPath = in_zipPath.Trim("\"".ToCharArray());    // Remove quotes if there are any
            m_bMakeMediaInfoFile = in_bMakeMediaInfoFile;
            m_bPackWavFiles = in_bPackWavFiles;
            m_bPackMidFiles = in_bPackMidFiles;
            m_bIncludeProfiler = in_bIncludeProfiler;
        }

        public string ProjectPath
        {
            get
            {
                return m_projectPath;
            }
        }

        public string ZipPath
        {
            get
            {
                return m_zipPath;
            }
        }

        /// <summary>
        /// Job keeps .wav media in the archive only when this is set.
        /// </summary>
        public bool PackWavFiles
        {
            get
            {
                return m_bPackWavFiles;
            }
        }

        /// <summary>
        /// Job keeps .mid media in the archive only when this is set.
        /// </summary>
        public bool PackMidFiles
        {
            get
            {
                return m_bPackMidFiles;
            }
        }

        /// <summary>
        /// When set, Job adds Originals.txt describing every media file found.
        /// </summary>
        public bool MakeMediaInfoFile
        {
            get
            {
                return m_bMakeMediaInfoFile;
            }
        }

        /// <summary>
        /// When set, Job adds every .prof file found at the archive root.
        /// </summary>
        public bool IncludeProfiler
        {
            get
            {
                return m_bIncludeProfiler;
            }
        }
    }

    /// <summary>
    /// Its Count becomes the progress bar's Maximum, and the bar's value restarts at 0.
    /// </summary>
    public class ProgressInfoInit
    {
        private int m_count;

        public ProgressInfoInit(int in_count)
        {
            m_count = in_count;
        }

        public int Count
        {
            get
            {
                return m_count;
            }
        }
    }

    /// <summary>
    /// Each instance advances the bar by one step and sets the label to Text.
    /// </summary>
    public class ProgressInfo
    {
        private string m_text;

        public ProgressInfo(string in_text)
        {
            m_text = in_text;
        }

        public string Text
        {
            get
            {
                return m_text;
            }
        }
    }
}
