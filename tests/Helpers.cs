/*
 * Shared test utilities for temp folders, reading files another process holds open, running
 * external tools and waiting while WinForms messages are pumped. Tests run one at a time because
 * they share ffmpeg processes, log.txt and VersionCheck's static paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeachClient.Tests
{
    static class Helpers
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        static Helpers()
        {
            // Loads the application's config so the tests log to the same log.txt that the update
            // tests read.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(BaseDirectory, "一师一课转码工具.exe.config")));
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string ReadShared(string path)
        {
            // FileShare.ReadWrite allows opening a log file that log4net still holds open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public static string Run(string file, string arguments)
        {
            Process process = Start(file, arguments);
            // Output is read to the end before waiting, so a full pipe cannot block the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        public static void WaitFor(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Returns quietly on timeout, and callers assert afterwards. DoEvents lets posted
            // BeginInvoke updates run on this thread, which owns the form.
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}
