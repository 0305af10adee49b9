// 替身: 原生转码库 TransVideo, 这里用 ffmpeg 以 512k 视频码率转码.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace TeachClient
{
    public class TransVideo
    {
        private static log4net.ILog log = LogHelper.GetLogger(typeof(TransVideo));
        private static Process process;
        private static double duration;
        private static double time;

        public static int Transcode(string source, string output, int row)
        {
            process = null;
            duration = time = 0;
            if (!File.Exists(source))
            {
                return -1;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo("ffmpeg", string.Format("-nostdin -y -i \"{0}\" -b:v 512k \"{1}\"", source, output)) { UseShellExecute = false, RedirectStandardError = true };
                p.ErrorDataReceived += (s, e) => Parse(e.Data);
                p.Start();
                p.BeginErrorReadLine();
                process = p;
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("无法启动ffmpeg！", ex);
                return -1;
            }
        }

        private static void Parse(string line)
        {
            Match m = Regex.Match(line ?? "", @"(Duration: |time=)(\d+):(\d+):([\d.]+)");
            if (m.Success)
            {
                double seconds = int.Parse(m.Groups[2].Value) * 3600 + int.Parse(m.Groups[3].Value) * 60 + double.Parse(m.Groups[4].Value, System.Globalization.CultureInfo.InvariantCulture);
                if (m.Groups[1].Value == "time=") time = seconds; else if (duration == 0) duration = seconds;
            }
        }

        public static void GetState(ref int pos, ref int state)
        {
            state = 0;
            if (process == null)
            {
                return;
            }
            if (process.HasExited)
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("ffmpeg转码失败，退出码" + process.ExitCode);
                }
                pos = 100;
                state = 1;
                return;
            }
            pos = duration > 0 ? (int)Math.Min(99, time * 100 / duration) : 0;
        }

        public static void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
        }
    }
}
