using System.Collections.Generic;

namespace SelsaLia.Core.Upload
{
    /// <summary>
    /// One group of files that go into one upload zip; FileListName names the zip (without its
    /// extension).
    /// </summary>
    public class LogFileList : List<LogFileInfo>
    {
        public string FileListName { get; set; }
    }
}
