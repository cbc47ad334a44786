using System;

namespace SelsaLia.Core.Upload
{
    /// <summary>
    /// A file found for upload: where it is on this machine, its file name and what kind of file
    /// it is.
    /// </summary>
    public class LogFileInfo
    {
        public enum FileType
        {
            Zip,
            Dmp,
            Log
        }

        public LogFileInfo(string localPath, string filename, FileType logFileType)
        {
            LocalPath = localPath;
            Filename = filename;
            LogFileType = logFileType;
        }

        public string LocalPath { get; }

        public string Filename { get; }

        public FileType LogFileType { get; }

        /// <summary>
        /// The server's upload address for one file, e.g.
        /// "http://host:8080/upload?customer=c&amp;username=u&amp;filename=dump_1.zip&amp;authorOidRoot=r";
        /// every value is escaped.
        /// </summary>
        public string BuildUploadUrl(string server, string customer, string username, string filename, string authorOidRoot)
        {
            return string.Format("{0}/upload?customer={1}&username={2}&filename={3}&authorOidRoot={4}",
                server.TrimEnd('/'),
                Uri.EscapeDataString(customer ?? string.Empty),
                Uri.EscapeDataString(username ?? string.Empty),
                Uri.EscapeDataString(filename ?? string.Empty),
                Uri.EscapeDataString(authorOidRoot ?? string.Empty));
        }
    }
}
