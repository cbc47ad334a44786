using System;
using System.IO;
using DesktopDictation.Config;

namespace SelsaLia.Core.Logging
{
    /// <summary>
    /// The program's log file: one text file per run in the logs folder, to which the log lines are
    /// appended. Files of earlier runs older than MaximumLogAgeInDays are deleted.
    /// </summary>
    public class DDCaptureLogger
    {
        /// <summary>
        /// How long log files are kept when MaximumLogAgeInDays is not set.
        /// </summary>
        public const int DefaultMaximumLogAgeInDays = 30;

        private readonly object _sync = new object();
        private string _logFile;

        /// <summary>
        /// The file the lines go to from now on; its folder is made when missing.
        /// </summary>
        public void SetLogFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (_sync)
            {
                _logFile = path;
            }
        }

        /// <summary>
        /// Appends the line to the log file; nothing happens before SetLogFile.
        /// </summary>
        public void WriteLine(string line)
        {
            lock (_sync)
            {
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, line + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Deletes the .txt files in the log file's folder last written more than
        /// MaximumLogAgeInDays ago, never the current log file.
        /// </summary>
        public void DeleteOldLogs()
        {
            string current;
            lock (_sync)
            {
                current = _logFile;
            }
            if (current == null)
            {
                return;
            }

            int maximumAgeInDays = AppSettings.Get(SettingKeys.MaximumLogAgeInDays, DefaultMaximumLogAgeInDays);
            DateTime oldest = DateTime.Now.AddDays(-maximumAgeInDays);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(current), "*.txt"))
            {
                if (Path.GetFullPath(file) != Path.GetFullPath(current) && File.GetLastWriteTime(file) < oldest)
                {
                    File.Delete(file);
                }
            }
        }
    }
}
