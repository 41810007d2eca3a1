using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Xunit;

// Job writes Info.txt and Originals.txt to the one temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WwiseProjectZipper.Tests
{
    /// <summary>
    /// Runs Job as JobForm does, on a project folder built in a temp folder.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string m_projectDir;
        private readonly string m_projectPath;
        private readonly string m_zipPath;

        public JobTests()
        {
            m_projectDir = Path.Combine(m_root, "P");
            m_projectPath = Path.Combine(m_projectDir, "P.wproj");
            m_zipPath = Path.Combine(m_root, "out.zip");

            Write("P.wproj", "<WwiseDocument/>");
            Write("Actors/a.wwu", "unit");
            Write("old.zip", "zip");
            Write("x.akd", "akd");
            Write(".cache/c.txt", "cache");
            Write("GeneratedSoundBanks/g.bnk", "bank");
            Write(".backup/b.txt", "backup");
            Write("Originals/SFX/m.mid", "MThd");
            Write("Originals/SFX/bad.wav", "not a wav file");
            WriteWav("Originals/SFX/s.wav", 10);
            WriteWav("Other/o.wav", 2000);
            Write("Sub/c.prof", "capture");
            Write(".git/HEAD", "ref");
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void PackagesProjectAndLeavesOutArchivesAndGeneratedFolders()
        {
            Assert.Equal("", Run(false, false, false, false));

            Dictionary<string, string> entries = ReadZip();
            Assert.Contains("Project File: '" + m_projectPath + "'", entries["Info.txt"]);
            Assert.Contains("Path: '" + Path.Combine(m_projectDir, "Originals") + "'", entries["Info.txt"]);
            Assert.Equal("<WwiseDocument/>", entries["P.wproj"]);
            Assert.Equal("unit", entries["Actors/a.wwu"]);
            foreach (string name in entries.Keys)
                Assert.DoesNotMatch(@"\.zip$|\.akd$|\.cache|GeneratedSoundBanks|\.backup|\.git", name);
        }

        [Fact]
        public void MediaInfoListsWavFormatAndNotAvailableRows()
        {
            Assert.Equal("", Run(true, false, false, false));

            string table = ReadZip()["Originals.txt"];
            string sfx = Path.DirectorySeparatorChar + "SFX" + Path.DirectorySeparatorChar;
            Assert.Contains(sfx + "s.wav\t0x0001\t2\t0x00000000\t44100\t176400\t4\t16\t10" + Environment.NewLine, table);
            Assert.Contains(sfx + "m.mid\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A", table);
            Assert.Contains(sfx + "bad.wav\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A\tN/A", table);
            Assert.Contains(Environment.NewLine + Path.Combine(m_projectDir, "Other", "o.wav") + "\t0x0001\t2\t0x00000000\t44100\t176400\t4\t16\t2000" + Environment.NewLine, table);
        }

        [Fact]
        public void StopReturnsNull()
        {
            Assert.Null(Run(true, true, true, true, "Finding all project files..."));

            // o.wav is larger than one 4096-byte copy, so Stop cuts its entry short.
            string oWav = Path.DirectorySeparatorChar + "Other" + Path.DirectorySeparatorChar + "o.wav";
            Assert.Null(Run(false, true, false, false, "Zipping '" + oWav + "'"));
        }

        [Fact]
        public void MissingProjectGivesErrorMessage()
        {
            File.Delete(m_projectPath);

            Assert.StartsWith("An error occurred while creating the zip file:\n", Run(false, false, false, false));
        }

        [Fact]
        public void OriginalsComeFromUserOverrideThenProjectFileThenDefault()
        {
            OriginalsInfo info = ProjectSettings.GetOriginals(m_projectPath);
            Assert.Equal(OriginalsInfo.Level.Project, info.m_level);
            Assert.Equal(Path.Combine(m_projectDir, "Originals"), info.m_path);

            Write("P.wproj", "<MiscSettingEntry Name=\"Originals\"><![CDATA[Media]]></MiscSettingEntry>");
            info = ProjectSettings.GetOriginals(m_projectPath);
            Assert.Equal(OriginalsInfo.Level.Project, info.m_level);
            Assert.Equal(Path.Combine(m_projectDir, "Media"), info.m_path);

            string subKey = @"Software\Talvovik Inc.\Wwise\OverrideOriginalFolder\Projects\" + m_projectDir.Replace(Path.DirectorySeparatorChar, '|') + "|";
            string userPath = Path.Combine(m_root, "UserOriginals");
            Registry.SetValue(@"HKEY_CURRENT_USER\" + subKey, "Active", 1);
            Registry.SetValue(@"HKEY_CURRENT_USER\" + subKey, "Path", userPath);
            try
            {
                info = ProjectSettings.GetOriginals(m_projectPath);
                Assert.Equal(OriginalsInfo.Level.User, info.m_level);
                Assert.Equal(userPath, info.m_path);

                Assert.Equal("", Run(false, false, false, false));
                Assert.Contains("Setting Level: User", ReadZip()["Info.txt"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(subKey);
            }
        }

        [Fact]
        public void WavAndMidOptionsPackOnlyTheirOwnMedia()
        {
            Assert.Equal("", Run(false, true, false, false));
            Dictionary<string, string> entries = ReadZip();
            Assert.True(entries.ContainsKey("Originals/SFX/s.wav"));
            Assert.True(entries.ContainsKey("Other/o.wav"));
            Assert.False(entries.ContainsKey("Originals/SFX/m.mid"));

            Assert.Equal("", Run(false, false, true, false));
            entries = ReadZip();
            Assert.Equal("MThd", entries["Originals/SFX/m.mid"]);
            Assert.False(entries.ContainsKey("Originals/SFX/s.wav"));
            Assert.False(entries.ContainsKey("Other/o.wav"));
        }

        [Fact]
        public void ProfilerCapturesGoToTheRootOnlyWithTheOption()
        {
            Assert.Equal("", Run(false, false, false, true));
            Assert.Equal("capture", ReadZip()["c.prof"]);

            Assert.Equal("", Run(false, false, false, false));
            Assert.False(ReadZip().ContainsKey("c.prof"));
        }

        /// <summary>
        /// in_cancelOn, when given, presses Stop as soon as that progress text is reported.
        /// </summary>
        private string Run(bool in_bMediaInfo, bool in_bWav, bool in_bMid, bool in_bProfiler, string in_cancelOn = null)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.ProgressChanged += (sender, e) =>
            {
                if (e.UserState is ProgressInfo && ((ProgressInfo)e.UserState).Text == in_cancelOn)
                    worker.CancelAsync();
            };

            PackageSettings settings = new PackageSettings(m_projectPath, m_zipPath, in_bMediaInfo, in_bWav, in_bMid, in_bProfiler);
            return new Job(settings, worker).Start();
        }

        /// <summary>
        /// Entry name to text, for every entry of the archive.
        /// </summary>
        private Dictionary<string, string> ReadZip()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            using (ZipFile zip = new ZipFile(m_zipPath))
            {
                foreach (ZipEntry entry in zip)
                {
                    using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
                        entries[entry.Name] = reader.ReadToEnd();
                }
            }
            return entries;
        }

        private string Write(string in_relativePath, string in_text)
        {
            string path = Path.Combine(m_projectDir, in_relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, in_text);
            return path;
        }

        /// <summary>
        /// A 16-bit stereo 44100 Hz PCM file of silence.
        /// </summary>
        private void WriteWav(string in_relativePath, int in_nSamples)
        {
            string path = Write(in_relativePath, "");
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + in_nSamples * 4);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)2);
                writer.Write(44100);
                writer.Write(44100 * 4);
                writer.Write((short)4);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(in_nSamples * 4);
                writer.Write(new byte[in_nSamples * 4]);
            }
        }
    }
}
