using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SelsaLia.CrashDumpUploder;
using UploadServer;
using Xunit;

namespace SelsaLia.Tests.Uploader
{
    /// <summary>
    /// The test changes FileUploader's static folders, so it must not run alongside other tests in
    /// the collection.
    /// </summary>
    [Collection("settings")]
    public class CrashDumpUploaderTests
    {
        /// <summary>
        /// A new folder for each run, so files left by earlier runs cannot be counted.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "SelsaLiaUploader-" + Guid.NewGuid().ToString("N"));

        static string Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text);
            return name;
        }

        static string[] Entries(string zip)
        {
            using (var archive = ZipFile.OpenRead(zip))
                return archive.Entries.Select(e => e.Name + "=" + new StreamReader(e.Open()).ReadToEnd()).OrderBy(e => e).ToArray();
        }

        [Fact]
        public void DumpsAndLogsAreZippedUploadedAndMovedOut()
        {
            string home = Path.Combine(Root, "home"), logs = Path.Combine(home, "logs"), received = Path.Combine(Root, "received");
            // The timestamp of this dump matches the first log, so both go into one zip. Dump b
            // has no log, and the other log is zipped alone.
            Write(home, "y2024m1d2h3m4s5ms6-a.dmp", "dump a");
            Write(home, "y2024m1d2h9m9s9ms9.dmp", "dump b");
            Write(logs, "y2024m1d2h3m4s5ms6.txt", "log of a");
            Write(logs, "y2024m1d3h1m1s1ms1.txt", "capture log");
            var oldHome = FileUploader.userDir;
            var oldLogs = FileUploader.logDir;
            // The folders are given with a trailing "/".
            FileUploader.userDir = new DirectoryInfo(home + "/");
            FileUploader.logDir = new DirectoryInfo(logs + "/");
            // A free port is taken and released, so nothing listens on it during the first upload.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            try
            {
                var zips = FileUploader.ZipFiles(FileUploader.FindLogFilesToUpload(true, 2));
                // With no server listening the zips stay to be offered again.
                FileUploader.UploadFiles(zips, "alice", "demo", "http://127.0.0.1:" + port, "1.2.3");
                // After the failed upload, all three zips are still in home.
                Assert.Equal(3, Directory.GetFiles(home, "*.zip").Length);
                using (var server = new UploadListener(port, received))
                {
                    server.Start();
                    // The same zip list is offered again, now with a server listening.
                    FileUploader.UploadFiles(zips, "alice", "demo", "http://127.0.0.1:" + port, "1.2.3");
                }
            }
            finally
            {
                FileUploader.userDir = oldHome;
                FileUploader.logDir = oldLogs;
            }

            Assert.Equal(new[] { "dump_y2024m1d2h3m4s5ms6.zip", "dump_y2024m1d2h9m9s9ms9.zip", "y2024m1d3h1m1s1ms1.zip" },
                Directory.GetFiles(received).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "y2024m1d2h3m4s5ms6-a.dmp=dump a", "y2024m1d2h3m4s5ms6.txt=log of a" }, Entries(Path.Combine(received, "dump_y2024m1d2h3m4s5ms6.zip")));
            Assert.Equal(new[] { "y2024m1d2h9m9s9ms9.dmp=dump b" }, Entries(Path.Combine(received, "dump_y2024m1d2h9m9s9ms9.zip")));
            Assert.Equal(new[] { "y2024m1d3h1m1s1ms1.txt=capture log" }, Entries(Path.Combine(received, "y2024m1d3h1m1s1ms1.zip")));
            // Checks only top-level files; the uploaded zips move into the "uploaded" subfolder.
            Assert.Empty(Directory.GetFiles(home));
            Assert.True(File.Exists(Path.Combine(home, "uploaded", "dump_y2024m1d2h9m9s9ms9.zip")));
        }

        /// <summary>
        /// Runs the uploader program itself, which works in its fixed macOS folder (MacFileSystemPaths)
        /// and needs the dictation program's localSettings.config there.
        /// </summary>
        [Fact]
        public void MalformedArgumentLeavesDefaultsAndUploadsNothing()
        {
            // The uploader program always works in this fixed folder.
            const string top = "/usr/local/share/WelreVan", home = top + "/DesktopDictationClient";
            // The whole tree is deleted afterwards only if this test created it.
            bool existed = Directory.Exists(top);
            string dump = Guid.NewGuid().ToString("N");
            try
            {
                // A minimal settings file is written only when none exists, so a real one is left
                // untouched.
                if (!File.Exists(home + "/localSettings.config")) Write(home, "localSettings.config", "<AppSettings/>");
                Write(home, dump + ".dmp", "dump");
                // One second earlier, so a log stamped with a coarse timestamp still counts.
                var started = DateTime.Now.AddSeconds(-1);
                // "not-base64!" is the malformed argument the program must survive with exit code
                // 0.
                var start = new ProcessStartInfo("dotnet") { ArgumentList = { typeof(FileUploader).Assembly.Location, "not-base64!" } };
                using (var process = Process.Start(start))
                {
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }

                // Takes the newest uploader log written since the start.
                string log = File.ReadAllText(new DirectoryInfo(home + "/logs").GetFiles("*_CrashDumpUploader.txt")
                    .Where(f => f.LastWriteTime >= started).OrderBy(f => f.LastWriteTime).Last().FullName);
                Assert.Contains("Command line args parse exception", log);
                Assert.Contains("UploadLogFiles=False NumberOfLogFilesToUpload=0 Username= Customer= Server=" + Environment.NewLine, log);
                // The dump is still zipped, but with no server set it is not moved to "uploaded".
                Assert.True(File.Exists(home + "/dump_" + dump + ".zip"));
                Assert.False(File.Exists(home + "/uploaded/dump_" + dump + ".zip"));
            }
            finally
            {
                if (!existed) Directory.Delete(top, true);
                else File.Delete(home + "/dump_" + dump + ".zip");
            }
        }
    }
}
