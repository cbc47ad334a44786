/*
 * Runs as a short-lived macOS process that reads a Base64-encoded JSON argument, configures file
 * logging and hands the upload parameters to FileUploader on a background worker. Main sets paths
 * and settings, starts logging under a startup timestamp, and exits with code 1 if another
 * instance of the same bundle is running. Parsed values are stored in static properties that
 * UploadAndClose reads later, so parsing has to finish before the worker starts. The process then
 * ends through Environment.Exit: code 0 after the worker completes, -2 if the fifteen-minute timer
 * fires first, and -1 on a startup error or an unhandled exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using Newtonsoft.Json;
using Ionic.Zip;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Foundation;
using AppKit;
using System.Linq;
using log4net.Repository.Hierarchy;
using log4net.Layout;
using log4net.Core;
using log4net.Appender;
using log4net;
using Configuration.Core;
using DesktopDictation.Config;
using System.ComponentModel;

namespace SelsaLia.CrashDumpUploder
{
    static class MainClass
    {
        private static log4net.ILog _log = null;
        /// <summary>
        /// Creates the logger on first use, and GetCurrentMethod().DeclaringType resolves to
        /// MainClass, so entries carry that class name.
        /// </summary>
        private static log4net.ILog log {
            get {
                return _log ?? (_log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType));
            }
        }

        /// <summary>
        /// Main fills this with a startup timestamp before logging is configured, and that value
        /// names the log file.
        /// </summary>
        public static string Time2FileName { get; set; }

        public static bool UploadLogFiles { get; set; }
        public static int NumberOfLogFilesToUpload { get; set; }
        public static bool RunningInPortableMode { get; set; }
        public static string Username { get; set; }
        public static string AuthorOidRoot { get; set; }
        public static string Customer { get; set; }
        public static string Server { get; set; }

        private static Timer _appKillTimer;
        /// <summary>
        /// 1000 ms × 60 × 15 = 900,000 ms, the longest the process may run before the timer ends
        /// it.
        /// </summary>
        const int FifteenMinutes = 1000 * 60 * 15;

        /// <summary>
        /// Runs UploadAndClose off the main thread, so the main thread is free to block in the
        /// Cocoa run loop.
        /// </summary>
        private static readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();

        private static void CheckIsAppAlreadyRunning()
        {
            // The count includes this process, so only a second copy with the same bundle
            // identifier triggers exit code 1.
            if (NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier).Count() > 1)
            {
                log.Info("Process is already running...");
                System.Environment.Exit(1);
            }
        }

        private static void Main(string[] cArgs)
        {
            // Paths and the config directory are set before any settings are loaded.
            FileSystem.Paths = new MacFileSystemPaths();
            AppSettings.SetConfigDirectory("/usr/local/share/WelreVan/DesktopDictationClient");
            AppSettings.LoadLocalConfigs("");
            AppSettings.LoadDebugConfigs("");
            AppSettings.LoadServerConfigs("");

            NSApplication.Init();
            // Time2FileName has no default value, so on this path it is null here and takes the
            // current local time.
            if (string.IsNullOrEmpty(Time2FileName))
            {
                Time2FileName = time2fileName(System.DateTime.Now);
            }
            GlobalContext.Properties["Time2FileName"] = Time2FileName;
            // The pid property feeds the %property{pid} field of the log pattern, so it must be
            // set before logging starts writing.
            GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
            ConfigureLogging();
			// Runs after logging is configured, so the duplicate-instance message reaches the log
			// file.
			CheckIsAppAlreadyRunning();

            try
            {
                string argsJSON = null;
                Exception exception = null;
                try
                {
                    string[] args = Environment.GetCommandLineArgs();
                    log.Info(string.Format("Arguments: {0}", args));

                    if (args.Length > 1)
                    {
                        // The argument after the program path must be Base64 of UTF-8 JSON; bad
                        // encoding or bad JSON throws, the error is kept in exception, and the
                        // properties stay at their defaults.
                        byte[] argsBytes = Convert.FromBase64String(args[1]);
                        argsJSON = Encoding.UTF8.GetString(argsBytes);
                        Dictionary<string, object> uploadArgs = JsonConvert.DeserializeObject<Dictionary<string, object>>(argsJSON);

                        // Each key is read in its own try, so one bad value leaves only that
                        // property unset; a missing key yields null, which Convert.ToBoolean turns
                        // into false and Convert.ToInt32 into 0.
                        try
                        {
                            RunningInPortableMode = Convert.ToBoolean(getCmdLineArg(uploadArgs, "RunningInPortableMode"));
                        }
                        catch { }
                        try
                        {
                            // A missing or non-string value becomes the empty string; logging is
                            // already configured by this point, so this value only appears in the
                            // summary line below and does not rename the log file.
                            Time2FileName = (getCmdLineArg(uploadArgs, "Time2FileName") as string) ?? string.Empty;
                        }
                        catch { }
                        try
                        {
                            Server = (string)getCmdLineArg(uploadArgs, "Server");
                        }
                        catch { }
                        try
                        {
                            UploadLogFiles = Convert.ToBoolean(getCmdLineArg(uploadArgs, "UploadLogFiles"));
                        }
                        catch { }
                        try
                        {
                            NumberOfLogFilesToUpload = Convert.ToInt32(getCmdLineArg(uploadArgs, "NumberOfLogFilesToUpload"));
                        }
                        catch { }
                        try
                        {
                            // The direct cast throws for a non-string JSON value, and the empty
                            // catch leaves the property null.
                            Username = (string)getCmdLineArg(uploadArgs, "Username");
                        }
                        catch { }
                        try
                        {
                            AuthorOidRoot = (string)getCmdLineArg(uploadArgs, "AuthorOidRoot");
                        }
                        catch { }
                        try
                        {
                            Customer = (string)getCmdLineArg(uploadArgs, "Customer");
                        }
                        catch { }
                        // Without a server there is nothing to upload to, so Main returns before
                        // the argument logging, the timer, the worker and the run loop, and the
                        // process ends.
                        if (string.IsNullOrWhiteSpace(Server))
						{
							return;
						}
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                }
                // Carriage returns and line feeds become underscores so each logged value stays on
                // one log line.
                log.Info(Regex.Replace(argsJSON ?? string.Empty, @"[\r\n]", "_"));
                if (exception != null)
                    log.Error("Command line args parse exception", exception);

                string safeUsername = Regex.Replace(Username ?? string.Empty, @"[\r\n]", "_");
                string safeCustomer = Regex.Replace(Customer ?? string.Empty, @"[\r\n]", "_");
                string safeServer = Regex.Replace(Server ?? string.Empty, @"[\r\n]", "_");
                string safeTime2FileName = Regex.Replace(Time2FileName ?? string.Empty, @"[\r\n]", "_");
                log.Info(String.Format("Time2FileName='{0}' UploadLogFiles={1} NumberOfLogFilesToUpload={2} Username={3} Customer={4} Server={5}",
                    safeTime2FileName, UploadLogFiles, NumberOfLogFilesToUpload, safeUsername, safeCustomer, safeServer));

                // Started before the upload, so a hung upload still ends the process after fifteen
                // minutes.
                BeginMax_UpTime_Timer();

				// UploadAndClose catches its own exceptions, so the completed handler runs whether
				// or not the upload succeeded.
				_backgroundWorker.DoWork += (s, e) =>  UploadAndClose();
				_backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
				_backgroundWorker.RunWorkerAsync();


            }
            catch (Exception exc)
            {
                log.Error(exc);
                System.Environment.Exit(-1);
            }

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // RunUntil with DistantFuture keeps the main thread in the Cocoa run loop until one of
            // the Environment.Exit calls ends the process.
            NSRunLoop.Main.RunUntil(NSDate.DistantFuture);
        }

        private static void ConfigureLogging()
        {
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly());

			PatternLayout patternLayout = new PatternLayout();
			// Each entry holds the pid, thread, timestamp, level padded to five characters, class,
			// method and message.
			patternLayout.ConversionPattern = "[%property{pid}][%t][%date] %-5p [%class][%M] - %m%n";
			patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
			roller.AppendToFile = true;
            // Each run gets its own log file in the shared logs folder, named by the startup
            // timestamp.
            roller.File = "/usr/local/share/WelreVan/DesktopDictationClient/logs/" + Time2FileName + "_CrashDumpUploader.txt";
			roller.Layout = patternLayout;
			// The file rolls at 10 MB and up to ten numbered backups are kept, while the current
			// file keeps its fixed name.
			roller.MaxSizeRollBackups = 10;
			roller.MaximumFileSize = "10MB";
			roller.RollingStyle = RollingFileAppender.RollingMode.Size;
			roller.StaticLogFileName = true;
            // MinimalLock opens the file only for each write, so the file is not held open between
            // entries.
            roller.LockingModel = new FileAppender.MinimalLock();
			roller.ActivateOptions();
			hierarchy.Root.AddAppender(roller);

			// Keeps logged events in memory alongside the file.
			log4net.Appender.MemoryAppender memory = new log4net.Appender.MemoryAppender();
			memory.ActivateOptions();
            hierarchy.Root.AddAppender(memory);

			// Info and above reach both appenders, and Debug entries are dropped.
			hierarchy.Root.Level = Level.Info;
			hierarchy.Configured = true;
        }

		static void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            log.Info("Upload background worker completed, shutting down...");
            // Exit code 0 marks the normal end after the worker, even when the upload only logged
            // an error.
            System.Environment.Exit(0);
		}

        private static void BeginMax_UpTime_Timer()
        {
            try
            {
                // With AutoReset false, the timer fires once.
                _appKillTimer = new Timer
                {
                    Interval = FifteenMinutes,
                    AutoReset = false,
                };

                _appKillTimer.Elapsed += (sender, args) =>
                {
                    log.Info("App kill timer elapsed, shutting down...");
                    // Exit code -2 sets a timeout apart from the other exit codes.
                    Environment.Exit(-2);
                };

                _appKillTimer.Enabled = true;
            }
            catch (Exception e)
            {
                log.Error("exception", e);
            }            
        }

        private static void UploadAndClose()
        {
            try
            {
                // Found files are zipped and uploaded with the user, customer, server and root
                // values, then old files are copied and old uploaded files deleted; an exception
                // in any step skips the steps after it.
                var filesToUpload = FileUploader.ZipFiles(FileUploader.FindLogFilesToUpload(UploadLogFiles, NumberOfLogFilesToUpload, RunningInPortableMode));
                FileUploader.UploadFiles(filesToUpload, Username, Customer, Server, AuthorOidRoot);
                FileUploader.CopyOldFilesToUploadedDirectory();
                FileUploader.DeleteOldUploadedFiles();
            }
            catch (Exception e)
            {
                log.Error("exception", e);
            }
            
        }

        private static object getCmdLineArg(Dictionary<string, object> uploadArgs, string arg)
        {
            // Returns null for a missing key, which the callers turn into false, 0, null or an
            // empty string depending on the property.
            if (uploadArgs.ContainsKey(arg))
                return uploadArgs[arg];
            return null;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
			// The as cast turns a non-Exception object into null.
			WriteExceptionSafelyAndShutDown(e.ExceptionObject as Exception);
        }

        private static void WriteExceptionSafelyAndShutDown(Exception exception)
        {
            // The exception passed in is not written, and the process exits with -1.
            System.Environment.Exit(-1);
        }

        private static string time2fileName(DateTime t)
        {
            // Fields are not zero-padded, and both month and minute use the letter m; for example,
            // 9:05:07.042 on day 3 of month 4 gives "…m4d3h9m5s7ms42".
            return "y" + t.Year.ToString() + "m" + t.Month.ToString() + "d" + t.Day.ToString() + "h" + t.Hour.ToString() + "m" + t.Minute.ToString() + "s" + t.Second.ToString() + "ms" + t.Millisecond.ToString();
        }
    }
}
