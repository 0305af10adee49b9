/*
 * Tests the version check's config file and update download against a local HTTP server. The
 * fixture starts one Python server for the whole class on a free loopback port, serving the
 * stubs/upfile/client folder. Each test gets a fresh temp folder that VersionCheck's static paths
 * point at.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TeachClient.Tests
{
    public class UpdateServer : IDisposable
    {
        public readonly string Served = Path.GetFullPath(Path.Combine(Helpers.BaseDirectory, "../../../../stubs/upfile/client"));
        public readonly string Url;
        private readonly Process process;

        public UpdateServer()
        {
            // Port 0 lets the system pick a free port, and the listener is released at once so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // server.py sits two levels above the served folder and takes the port as its
            // argument.
            process = Helpers.Start("python3", Path.Combine(Served, "../../server.py") + " " + port);
            // Blocks until a TCP connect succeeds, for up to 10 seconds.
            Helpers.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 10);
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class UpdateTests : IClassFixture<UpdateServer>
    {
        private readonly UpdateServer server;
        private readonly VersionCheck check = new VersionCheck();
        private readonly string folder = Helpers.NewFolder();
        private readonly string ini;

        public UpdateTests(UpdateServer server)
        {
            this.server = server;
            // xUnit builds a new instance per test, so every test writes config.ini into its own
            // folder.
            VersionCheck.apppath = folder;
            VersionCheck.configfile = ini = folder + "\\config.ini";
        }

        private bool CheckUpdateReturns()
        {
            // Run on its own thread and joined with a 10-second limit, so a check that blocks
            // fails the test instead of hanging it.
            Thread thread = new Thread(check.CheckUpdate) { IsBackground = true };
            thread.Start();
            return thread.Join(10000);
        }

        private void PointAt(string url)
        {
            File.WriteAllText(Path.Combine(folder, "config.ini"), "[sysconfig]\nweburl=" + url + "\nversion=1.0.0\n");
        }

        [Fact]
        public void FirstStartWritesDefaultsAndLogsIt()
        {
            check.CreateINI(ini);
            Assert.Equal("1.0.0", check.IniReadValue(ini, "sysconfig", "version"));
            Assert.Equal("http://test1.transcode.example", check.IniReadValue(ini, "sysconfig", "weburl"));
            // A key that is absent reads as an empty string.
            Assert.Equal("", check.IniReadValue(ini, "sysconfig", "nokey"));
            Assert.Contains("不存在配置文件,初始化配置文件.", Helpers.ReadShared(Path.Combine(Helpers.BaseDirectory, "log.txt")));
        }

        [Fact]
        public void UpdaterIsFetchedKeptAndReplaced()
        {
            PointAt(server.Url);
            string updater = Path.Combine(folder, "wkwupdata.exe");
            byte[] served = File.ReadAllBytes(Path.Combine(server.Served, "wkwupdata.exe"));
            check.CreateINI(ini);
            Assert.Equal(served, File.ReadAllBytes(updater));

            // An unchanged updater keeps its old write time, so the second call must not download
            // it again; once its bytes change, the next call replaces it.
            DateTime old = new DateTime(2020, 1, 1);
            File.SetLastWriteTime(updater, old);
            check.CreateINI(ini);
            Assert.Equal(old, File.GetLastWriteTime(updater));

            File.AppendAllText(updater, "changed");
            check.CreateINI(ini);
            Assert.Equal(served, File.ReadAllBytes(updater));
        }

        [Fact]
        public void DownLoadFileReportsSuccessOnlyForServedFiles()
        {
            Assert.Equal("SUCCESS", new DownLoad().DownLoadFile(server.Url + "/upfile/client/up.txt", Path.Combine(folder, "up.txt")));
            // A file the server does not have yields an empty string rather than an exception.
            Assert.Equal("", new DownLoad().DownLoadFile(server.Url + "/upfile/client/missing.txt", Path.Combine(folder, "missing.txt")));
        }

        [Fact]
        public void CheckUpdateGoesOnWithoutPromptWhenCurrentOrUnreachable()
        {
            PointAt(server.Url);
            Assert.True(CheckUpdateReturns());
            // Nothing normally listens on loopback port 1, so the server is unreachable.
            PointAt("http://127.0.0.1:1");
            Assert.True(CheckUpdateReturns());
        }
    }
}
