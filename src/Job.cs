/*
 * Builds a zip archive of a project folder on a background worker thread, reporting progress and
 * the outcome back through that worker. Start runs the steps in a fixed order. It resolves the
 * originals folder, walks the project folder and sorts the files found into media, profiler and
 * other project lists, and resizes the progress range from those counts. It then writes Info.txt,
 * the project files, the optional Originals.txt, the selected media and the optional profiler
 * files into one ZipOutputStream. Every entry goes through AddFile. Cancellation is polled on the
 * shared worker between steps and inside loops, and a pending cancel makes Start return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using ManagedWavHelpers;

namespace WwiseProjectZipper
{
	/// <summary>
	/// One instance serves one run; it only reads the settings, and uses the worker both as the
	/// channel for progress messages and as the source of the cancellation flag.
	/// </summary>
	internal class Job
    {
        private PackageSettings       m_settings;
        /// <summary>
        /// ReportProgress on this worker throws unless WorkerReportsProgress is enabled, and
        /// CancellationPending is the only stop signal the job ever reads.
        /// </summary>
        private BackgroundWorker      m_worker;

        public Job(PackageSettings in_settings, BackgroundWorker in_worker)
        {
            m_settings = in_settings;
            m_worker = in_worker;
        }

        // Executes the job. Returns a string indicating the result, or null if cancelled.
        public string Start()
        {
            try
            {
                // A provisional range used only while the files are still being searched; it is
                // replaced once the file counts are known.
                InitProgress(1000);

                ProjectInfo projectInfo = GetProjectInfo();

                List<string> mediaFiles;
                List<string> projectFiles;
                List<string> profFiles;
                GetProjectFiles(projectInfo, out mediaFiles, out projectFiles, out profFiles);
                if (m_worker.CancellationPending)
                    return null;

                // One step per project, media and profiler file plus four; for example 10 project
                // files, 3 media files and 1 profiler file give 4 + 10 + 3 + 1 = 18 steps.
                InitProgress(4 + projectFiles.Count + mediaFiles.Count + profFiles.Count);

                // File.Delete does not throw when the file is absent, but it does throw when the
                // target folder does not exist, which ends in the catch below.
                File.Delete(m_settings.ZipPath);
                // The using block disposes the stream and its file even when a step returns null
                // early, so a cancelled run leaves a partial archive on disk.
                using (var zipStream = new ZipOutputStream(File.Create(m_settings.ZipPath)))
                {
                    // SharpZipLib compression level on its 0 to 9 scale, where 0 stores without
                    // compression and 9 compresses hardest.
                    zipStream.SetLevel(5);

                    // Info.txt is written first and reports the media count taken before the
                    // .wav/.mid filtering applied further down.
                    AddInfoFile(projectInfo, mediaFiles.Count, zipStream);
                    if (m_worker.CancellationPending)
                        return null;

                    AddProjectFiles(m_settings.ProjectPath, projectFiles, zipStream);
                    if (m_worker.CancellationPending)
                        return null;

                    // Originals.txt lists every media file, both .wav and .mid, whatever the two
                    // Pack flags say.
                    if (m_settings.MakeMediaInfoFile)
                        AddMediaInfoFile(projectInfo.m_originals.m_path, mediaFiles, zipStream);

                    // .wav files go in with PackWavFiles and .mid files with PackMidFiles.
                    AddWAVFiles(projectInfo.m_originals.m_path, Path.GetDirectoryName(projectInfo.m_projectPath), mediaFiles.FindAll(file => Path.GetExtension(file) == ".wav" ? m_settings.PackWavFiles : m_settings.PackMidFiles), zipStream);

                    if (m_settings.IncludeProfiler)
                        AddProfilerFiles(profFiles, zipStream);

                    // Finish writes the zip central directory; without it the archive on disk
                    // could not be opened.
                    zipStream.Finish();
                    zipStream.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure, including I/O on a source file, becomes a message instead of
                // reaching the worker. After Stop it is null: a file cut short by cancellation
                // makes closing the stream throw.
                if (m_worker.CancellationPending)
                    return null;
                return "An error occurred while creating the zip file:\n" + e.Message;
            }

            // The empty string means success, which JobForm tells apart from null (cancelled) and
            // from any other text (an error message).
            return m_worker.CancellationPending ? null : "";
        }
		
        /// <summary>
        /// The percentage argument is always 0; the form reads only the ProgressInfoInit payload
        /// and resets its bar to the given maximum.
        /// </summary>
        private void InitProgress(int in_nCount)
        {
            m_worker.ReportProgress(0, new ProgressInfoInit(in_nCount));
        }

        /// <summary>
        /// The form advances its bar by one step for each call and shows the text in its label.
        /// </summary>
        private void ReportProgress(string in_text)
        {
            m_worker.ReportProgress(0, new ProgressInfo(in_text));
        }

        /// <summary>
        /// The originals folder is resolved once here, and the later path trimming in AddWAVFiles
        /// and Originals.txt depends on it.
        /// </summary>
        private ProjectInfo GetProjectInfo()
        {
            return new ProjectInfo
            {
                m_projectPath = m_settings.ProjectPath,
                m_originals = ProjectSettings.GetOriginals(m_settings.ProjectPath)
            };
        }

        /// <summary>
        /// Routes each name by its extension alone, compared case-sensitively, so "A.WAV" ends up
        /// in the project list and a name without an extension also goes there.
        /// </summary>
        private void SortFiles(string[] in_allFiles, List<string> out_MediaFiles, List<string> out_ProjectFiles, List<string> out_ProfFiles)
        {
            foreach (string fileName in in_allFiles)
            {
                string extension = Path.GetExtension(fileName);
                if (extension == ".wav" || extension == ".mid")
                {
                    out_MediaFiles.Add(fileName);
                }
                else if ( extension == ".prof" )
                {
                    out_ProfFiles.Add(fileName);
                }
                // Must exclude archives and generated files because archives of archive would be enormous (and shouldn't/wouldn't happen either way)
                else if (extension != ".zip" && extension != ".akd")
                {
                    out_ProjectFiles.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Scans the top-level files of the project folder, then each top-level subfolder
        /// recursively unless its path contains one of the excluded names. Only top-level folder
        /// paths are tested, so a ".cache" folder nested inside an accepted folder is still
        /// included.
        /// </summary>
        void GetProjectFiles(ProjectInfo in_projectInfo, out List<string> out_MediaFiles, out List<string> out_ProjectFiles, out List<string> out_ProfFiles)
        {
            out_MediaFiles = new List<string>();
            out_ProjectFiles = new List<string>();
            out_ProfFiles = new List<string>();

            ReportProgress("Finding all project files...");

            // The "*.*" pattern matches every file, including names without an extension.
            string[] files = Directory.GetFiles(Path.GetDirectoryName(m_settings.ProjectPath), "*.*");
            SortFiles(files, out_MediaFiles, out_ProjectFiles, out_ProfFiles);

            var dirs = Directory.GetDirectories(Path.GetDirectoryName(m_settings.ProjectPath));
            foreach (string dir in dirs)
            {
                // Exclude caches and generated soundbanks
                if (!dir.Contains(".cache") && !dir.Contains("GeneratedSoundBanks") && !dir.Contains(".backup"))
                {
                    // SearchOption.AllDirectories pulls in every file under this subfolder in a
                    // single call, so the lists are complete before any zipping starts.
                    files = Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories);
                    SortFiles(files, out_MediaFiles, out_ProjectFiles, out_ProfFiles);
                }
            }
        }

        void AddProjectFiles(string in_projectPath, List<string> in_projectFiles, ZipOutputStream io_zipStream)
        {
            string projectDir = Path.GetDirectoryName(in_projectPath);

            // The first message shows the project file name relative to its folder, e.g.
            // "C:\P\Game.wproj" becomes "\Game.wproj".
            ReportProgress(String.Format("Zipping '{0}'", in_projectPath.Remove(0, projectDir.Length)));
            foreach (string file in in_projectFiles)
            {
                // Trim file name
                string zipFile = file.Remove(0, projectDir.Length);
                // The relative name keeps its leading separator: "C:\P\Actors\a.wwu" under "C:\P"
                // gives "\Actors\a.wwu". Only names whose top-level part starts with a dot, such
                // as "\.git\..." ("/.git/..." under Mono), are skipped below, and they still
                // advance the progress bar.
                ReportProgress(String.Format("Zipping '{0}'", zipFile));

                // Exclude hidden directories
                if (!zipFile.StartsWith(Path.DirectorySeparatorChar + "."))
                    AddFile(Path.GetDirectoryName(zipFile), file, io_zipStream);
            }
        }

        /// <summary>
        /// Media under the originals folder go below an "Originals" folder in the archive; other
        /// media keep their path relative to the project folder. For example, with originals
        /// "C:\O", the file "C:\O\SFX\a.wav" strips to "\SFX\a.wav" and lands in the entry folder
        /// "Originals\SFX".
        /// </summary>
        void AddWAVFiles(string in_originalsFolder, string in_projectFolder, List<string> in_wavFiles, ZipOutputStream io_zipStream)
        {
            foreach (string wavFile in in_wavFiles)
            {
                string strippedFile = null;
                // WAV inside originals folder ?
                bool isOriginalFile = wavFile.Contains(in_originalsFolder);
                if (isOriginalFile)
                {
                    // Trim WAV file name
                    strippedFile = wavFile.Remove(0, in_originalsFolder.Length);
                }
                else
                {
                    // Trim WAV file name
                    strippedFile = wavFile.Remove(0, in_projectFolder.Length);
                }
                ReportProgress(String.Format("Zipping '{0}'", strippedFile));

                // In case of originals folder, add to sub-directory 'Originals'
                if (isOriginalFile)
                    AddFile("Originals" + Path.GetDirectoryName(strippedFile), wavFile, io_zipStream);
                else
                    AddFile(Path.GetDirectoryName(strippedFile), wavFile, io_zipStream);

                // Checked after each file, so Stop takes effect at the next file boundary; AddFile
                // also stops copying mid-file.
                if (m_worker.CancellationPending)
                    break;
            }
        }

        /// <summary>
        /// Builds Originals.txt in the user's temp folder, overwriting any copy left by an earlier
        /// run, and then adds it at the archive root.
        /// </summary>
        void AddMediaInfoFile(string in_originalsFolder, List<string> in_mediaFiles, ZipOutputStream io_zipStream)
        {
            string infoFilepath = Path.Combine(Path.GetTempPath(), "Originals.txt");
            File.Delete(infoFilepath);
            using (TextWriter writer = File.CreateText(infoFilepath))
            {
                AddWAVInfoFile(in_originalsFolder, in_mediaFiles, writer);

                writer.Close();
            }

            // After Stop, the partly written list is left out of the archive.
            if (!m_worker.CancellationPending)
				AddFile("", infoFilepath, io_zipStream);
        }

        /// <summary>
        /// Writes a tab-separated table with one row per media file. A .mid file, or a .wav whose
        /// header GetFileInfo cannot read, gets "N/A" in every column. An empty list writes
        /// nothing, so Originals.txt is still added but is empty.
        /// </summary>
        void AddWAVInfoFile(string in_originalsFolder, List<string> in_mediaFiles, TextWriter in_writer)
        {
            if (in_mediaFiles.Count == 0)
                return;

            in_writer.WriteLine("WAV Files");
            in_writer.WriteLine("");
            in_writer.WriteLine("Path\tFormat Tag\tNum Channels\tChannel Mask\tSample Rate\tAvg Bytes Per Sec\tBlock Align\tBit Depth\tNum Samples");
            in_writer.WriteLine("");
            WavFileInfo wavInfo = new WavFileInfo();

            int nFiles = 0;
            foreach (string mediaFile in in_mediaFiles)
            {
                // Files outside the originals folder keep their full path.
                string strippedFile = mediaFile.Contains(in_originalsFolder) ? mediaFile.Remove(0, in_originalsFolder.Length) : mediaFile;

                // To allow cancellation, sleep at regular intevals. Sleeping here was chosen because it allow immediate Cancel response time, at the expense of being slightly slower.
                nFiles++;
                // nFiles counts up to 26 and then resets to 0, so the thread sleeps 25 ms after
                // every 26 files.
                if (nFiles > 25)
                {
                    System.Threading.Thread.Sleep(25);
                    nFiles = 0;
                }

                ReportProgress(String.Format("Originals.txt: Adding '{0}'", strippedFile));
                // Hex columns use fixed widths: the format tag prints as four digits (e.g. 0x0001)
                // and the channel mask as eight.
                if (Path.GetExtension(mediaFile) == ".wav" && wavInfo.GetFileInfo(mediaFile))
                    in_writer.WriteLine(string.Format("{0}\t0x{1:X4}\t{2}\t0x{3:X8}\t{4}\t{5}\t{6}\t{7}\t{8}",
                        strippedFile,
                        wavInfo.m_wFormatTag,
                        wavInfo.m_nChannels,
                        wavInfo.m_dwChannelMask,
                        wavInfo.m_nSamplesPerSec,
                        wavInfo.m_nAvgBytesPerSec,
                        wavInfo.m_nBlockAlign,
                        wavInfo.m_wBitsPerSample,
                        wavInfo.m_nNumFrames));
                else
                    in_writer.WriteLine(String.Format("{0}\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A", strippedFile));

                // Stopping here ends the table early; AddMediaInfoFile then skips adding the file.
                if (m_worker.CancellationPending)
                    break;
            }

            if (nFiles != 0)
                in_writer.WriteLine("");
        }

        /// <summary>
        /// Writes Info.txt to the temp folder with the project path, the originals folder and its
        /// level, the media count, the system text block and a per-drive summary, then adds it at
        /// the archive root unless Stop was pressed.
        /// </summary>
        void AddInfoFile(ProjectInfo in_projectInfo, int in_MediaFilesCount, ZipOutputStream io_zipStream)
        {
            ReportProgress("Retrieving information about the system (Info.txt)...");
            string infoFilepath = Path.Combine(Path.GetTempPath(), "Info.txt");
            File.Delete(infoFilepath);
            using ( TextWriter writer = File.CreateText( infoFilepath ) )
            {
				writer.WriteLine("Project File: '" + in_projectInfo.m_projectPath + "'");
                writer.WriteLine();
                writer.WriteLine("Originals Folder:");
                writer.WriteLine("\t* Setting Level: " + in_projectInfo.m_originals.m_level.ToString());
                writer.WriteLine("\t* Path: '" + in_projectInfo.m_originals.m_path + "'");
                writer.WriteLine("\t* File Count: " + in_MediaFilesCount.ToString());
                writer.WriteLine();

                writer.Write(AK.Common.SystemInfo.Text);


                writer.WriteLine("Disk Drives:");
                // Label, format and space are read only when IsReady, because DriveInfo throws on
                // those properties for a drive that is not ready, such as an empty optical drive.
                var driveinfo = DriveInfo.GetDrives();
                foreach (var drive in driveinfo)
                {
                    if (m_worker.CancellationPending)
                        break;

                    writer.WriteLine("\t* Drive {0}", drive.Name);
                    writer.WriteLine("\t\t- Drive type: {0}", drive.DriveType);
                    if (drive.IsReady)
                    {
                        writer.WriteLine("\t\t- Volume label: {0}", drive.VolumeLabel);
                        writer.WriteLine("\t\t- File system: {0}", drive.DriveFormat);
                        // "{0, 15}" right-aligns each readable size in 15 characters so that the
                        // three size lines form a column.
                        writer.WriteLine("\t\t- Available space to current user:{0, 15}", AK.Common.SystemInfo.BytesToReadableString(drive.AvailableFreeSpace));
                        writer.WriteLine("\t\t- Total available space:          {0, 15}", AK.Common.SystemInfo.BytesToReadableString(drive.TotalFreeSpace));
                        writer.WriteLine("\t\t- Total size of drive:            {0, 15}", AK.Common.SystemInfo.BytesToReadableString(drive.TotalSize));
                    }
                }

                writer.WriteLine();
                writer.Close();
            }
            if (!m_worker.CancellationPending)
				AddFile("", infoFilepath, io_zipStream);
        }

        /// <summary>
        /// The entry name is the cleaned folder plus the source file name, and an empty folder puts
        /// the file at the archive root. For example, "\Actors" becomes "Actors/", giving the entry
        /// "Actors/a.wwu".
        /// </summary>
        void AddFile(string in_directory, string in_sourceFile, ZipOutputStream io_zipStream)
        {
            // Sanitize directory
            string sanitizedDir = in_directory;
            if (sanitizedDir.Length > 0)
            {
                // No leading slashes
                if (sanitizedDir[0] == '/' || sanitizedDir[0] == '\\')
                    sanitizedDir = sanitizedDir.Remove(0, 1);
                // Add trailing slash
                if (sanitizedDir.Length != 0 && sanitizedDir[sanitizedDir.Length - 1] != '/' && sanitizedDir[sanitizedDir.Length - 1] != '\\')
                    sanitizedDir += '/';
            }

            ZipEntry entry = new ZipEntry(sanitizedDir + Path.GetFileName(in_sourceFile));
            // Declaring the size before the data is copied is why a copy cut short by cancellation
            // leaves the entry short and makes closing the stream throw, as Start handles.
            entry.Size = new FileInfo(in_sourceFile).Length;
            entry.DateTime = File.GetLastWriteTime(in_sourceFile);
            io_zipStream.PutNextEntry(entry);

            // Add file to zip stream
            using (FileStream fs = File.OpenRead(in_sourceFile))
            {
                byte[] buffer = new byte[4096];
                int nBytes = 0;
                // Copies 4096-byte blocks until Read returns 0 (the last Write then adds nothing)
                // or until cancellation is pending, which can stop partway through a file.
                do
                {
                    nBytes = fs.Read(buffer, 0, buffer.Length);
                    io_zipStream.Write(buffer, 0, nBytes);
                }
                while (nBytes > 0 && !m_worker.CancellationPending);
            }
        }

        /// <summary>
        /// Each .prof file goes to the archive root. No progress message is sent for these files,
        /// and there is no cancel check between them.
        /// </summary>
        void AddProfilerFiles(List<string> in_profFiles, ZipOutputStream io_zipStream)
        {
            foreach (string profFile in in_profFiles)
			{
                // Add prof file directly as root directory of archive
                AddFile("", profFile, io_zipStream);
            }
        }
    }
}
