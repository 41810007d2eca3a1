/*
 * Finds where a project's original media live and records whether that location comes from a
 * per-user setting or from the project file. GetOriginals checks a per-user registry override
 * first. It then falls back to the Originals entry in the project file, and finally to an
 * "Originals" folder beside the project file. The result is made absolute and stripped of trailing
 * backslashes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace WwiseProjectZipper
{
    class OriginalsInfo
    {
        /// <summary>
        /// User means the path came from the per-user registry override; Project means it came from
        /// the project file or from the default.
        /// </summary>
        public enum Level 
        {
            Project,
            User,
        };
        public OriginalsInfo.Level m_level;
        public string m_path;
    }

    class ProjectInfo
    {
        public string m_projectPath;
        public OriginalsInfo m_originals;
    }

    class ProjectSettings
    {
        static public OriginalsInfo GetOriginals(string in_projectPath)
        {
            OriginalsInfo originalsInfo = GetOriginalsInfoFromUserSettings(in_projectPath);
            if (originalsInfo == null)
            {
                // No user setting. Read project file instead.
                originalsInfo = new OriginalsInfo();
                originalsInfo.m_level = OriginalsInfo.Level.Project;

                // "(.+)" is greedy and does not cross line breaks, so it captures up to the last
                // closing CDATA tag on that line.
                Regex regex = new Regex("<MiscSettingEntry Name=\"Originals\"><!\\[CDATA\\[(.+)\\]\\]></MiscSettingEntry>");

                Match match = regex.Match(File.ReadAllText(in_projectPath));
                // The pattern has one capture group, so Groups.Count is 2 even without a match;
                // the group value is then empty, and the next check replaces it with the default.
                if (match.Groups.Count > 1)
                    originalsInfo.m_path = match.Groups[1].Value;

                if ( string.IsNullOrEmpty(originalsInfo.m_path) )
                {
                    originalsInfo.m_path = GetDefaultOriginalsPath(in_projectPath);
                }
            }

            // A relative setting is resolved against the project folder, e.g. "..\Media" becomes
            // "C:\P\..\Media".
            if (!Path.IsPathRooted(originalsInfo.m_path))
                originalsInfo.m_path = Path.Combine(Path.GetDirectoryName(in_projectPath), originalsInfo.m_path);

            // Removing the trailing backslash makes the later trimming keep a leading separator:
            // "C:\O\" becomes "C:\O", and "C:\O\a.wav" then trims to "\a.wav".
            originalsInfo.m_path = originalsInfo.m_path.TrimEnd("\\".ToCharArray());

            return originalsInfo;
        }

        static private string GetDefaultOriginalsPath(string in_projectPath)
        {
            return Path.Combine(Path.GetDirectoryName(in_projectPath), "Originals");
        }

        static private OriginalsInfo GetOriginalsInfoFromUserSettings(string in_projectPath)
        {
            // The project folder becomes one subkey name with '|' for each directory separator
            // and a trailing '|': "C:\P" gives "C:|P|", and "/tmp/P" under Mono "|tmp|P|".
            string keyPath = @"HKEY_CURRENT_USER\Software\Talvovik Inc.\Wwise\OverrideOriginalFolder\Projects\" + Path.GetDirectoryName(in_projectPath).Replace(Path.DirectorySeparatorChar, '|');
            // A drive-root project already ends in '|', e.g. "C:\" gives "C:|", so nothing is
            // appended.
            if (keyPath[keyPath.Length - 1] != '|')
                keyPath += '|';

            int nActive = 0;
            try
            {
                // GetValue returns null for a missing key and "0" for a missing value; unboxing
                // either into int throws, and the catch leaves nActive at 0.
                nActive = (int)Registry.GetValue(keyPath, "Active", "0");
            }
            catch (Exception)
            {
                /// The key or value doesn't exist. Nothing more to do.
            }

            // Any nonzero Active value turns the override on.
            if (nActive == 0)
                return null;

            OriginalsInfo originalsInfo = new OriginalsInfo();
            originalsInfo.m_level = OriginalsInfo.Level.User;
            try
            {
                // A missing Path value yields "", and the check below then falls back to the
                // default folder.
                originalsInfo.m_path = (string)Registry.GetValue(keyPath, "Path", "");
            }
            catch (Exception)
            {
                /// The key or value doesn't exist. Nothing more to do.
            }
            if (string.IsNullOrEmpty(originalsInfo.m_path))
                originalsInfo.m_path = GetDefaultOriginalsPath(in_projectPath);

            return originalsInfo;
        }
    }
}
