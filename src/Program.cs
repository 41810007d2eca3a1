using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WwiseProjectZipper
{
    static class Program
    {
        /// <summary>
        /// ProjectZipper.exe &lt;project .wproj&gt; &lt;zip file&gt; [-mediainfo] [-wav] [-mid] [-profiler]
        /// </summary>
        [STAThread]
        static void Main(string[] in_args)
        {
            List<string> paths = new List<string>();
            List<string> options = new List<string>();
            foreach (string arg in in_args)
                (arg.StartsWith("-") ? options : paths).Add(arg);

            if (paths.Count < 2)
            {
                MessageBox.Show("Usage: ProjectZipper.exe <project .wproj> <zip file> [-mediainfo] [-wav] [-mid] [-profiler]", "ProjectZipper");
                return;
            }

            Application.EnableVisualStyles();
            PackageSettings settings = new PackageSettings(paths[0], paths[1], options.Contains("-mediainfo"), options.Contains("-wav"), options.Contains("-mid"), options.Contains("-profiler"));
            new JobForm(settings).Start(null);
        }
    }
}
