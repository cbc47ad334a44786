/*
 * Gathers crash dumps, their matching logs, existing zip archives and, optionally, recent capture
 * logs from two fixed directories, then packs and uploads them. FindLogFilesToUpload groups files
 * into named lists, ZipFiles turns each list into one archive in userDir and deletes the zipped
 * dumps, and UploadFiles posts each archive to a server and moves it into an "uploaded" subfolder
 * on success. The names given to the lists become zip names, which is how a later run knows a dump
 * prefix is already packed. CopyOldFilesToUploadedDirectory and DeleteOldUploadedFiles keep that
 * subfolder and userDir from growing without bound. Errors are logged and swallowed, so each step
 * returns whatever it managed to do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using SelsaLia.Core;
using SelsaLia.Core.Upload;
using Ionic.Zip;

using log4net;

namespace SelsaLia.CrashDumpUploder
{
    /// <summary>
    /// All members are static, so the directory fields and the logger are shared by every caller in
    /// the process.
    /// </summary>
    public class FileUploader
    {
        /// <summary>
        /// Zips and dumps are looked for, and zips are written, here. Because the field is public
        /// and static, changing it redirects every method at once.
        /// </summary>
        public static DirectoryInfo userDir = new DirectoryInfo("/usr/local/share/WelreVan/DesktopDictationClient/");
        /// <summary>
        /// Only text logs are searched here. Zips built from them still go into userDir.
        /// </summary>
        public static DirectoryInfo logDir = new DirectoryInfo("/usr/local/share/WelreVan/DesktopDictationClient/logs/");
        
        private static ILog _log = null;
        private static ILog log
        {
            // The logger is created on first access and then reused. GetCurrentMethod runs inside
            // this getter, so DeclaringType resolves to this class.
            get { return _log ?? (_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType)); }
        }
        
        /// <summary>
        /// Returns one LogFileList per upload unit: an existing zip on its own, a dump prefix with
        /// its dumps and logs, or a capture log base name with its logs. If anything throws, the
        /// lists gathered up to that point are returned.
        /// </summary>
        public static List<LogFileList> FindLogFilesToUpload(bool uploadLogFiles, int numberOfLogFilesToUpload, bool runningInPortableMode = false)
        {
            var filesToUploadLists = new List<LogFileList>();
            try
            {
                // This sets a global configuration flag as a side effect before any search
                // happens.
                Configuration.Core.FileSystem.RunningInPortableMode = runningInPortableMode;

                log.Info("Looking for zips, and dumps in " + userDir.FullName);
                log.Info("Looking for logs in " + logDir.FullName);

                //find all zips first since they are already compressed
                foreach (var zipFile in userDir.GetFiles("*.zip"))
                {
                    log.Info("Found zip=" + zipFile.Name);
                    // FileListName holds the zip name without its extension. The skip checks below
                    // compare against it, so a zip built on an earlier run suppresses a second
                    // packing of the same dumps.
                    LogFileList zipFileList = new LogFileList() { new LogFileInfo(zipFile.FullName, zipFile.Name, LogFileInfo.FileType.Zip) };
                    zipFileList.FileListName = Path.GetFileNameWithoutExtension(zipFile.Name);
                    filesToUploadLists.Add(zipFileList);
                }

                //get list of current dump files
                var dumpTime2FileNames = new List<string>();
                foreach (var dumpFile in userDir.GetFiles("*.dmp"))
                {
                    //DumpTime2 if it exists..
                    var nameNoExt = Path.GetFileNameWithoutExtension(dumpFile.Name);
                    // The prefix is the part of the name before the first hyphen. For example,
                    // "crash123-2.dmp" and "crash123.dmp" both give "crash123".
                    var dumpTime2FileName = nameNoExt.Contains("-") ? nameNoExt.Substring(0, nameNoExt.IndexOf("-")) : nameNoExt;
                    
                    // FirstOrDefault yields null when the prefix isn't in the list yet, so each
                    // prefix is added only once even when it has several dump parts.
                    if (string.IsNullOrEmpty(dumpTime2FileNames.FirstOrDefault(x => x == dumpTime2FileName)))
                    {
                        dumpTime2FileNames.Add(dumpTime2FileName);
                    }
                }

                //verify each dump corresponds to a compressed file
                foreach (var dumpTime2FileName in dumpTime2FileNames)
                {
                    //if this file has already been zipped, skip
                    if (filesToUploadLists.Count(u => u.FileListName.Contains(dumpTime2FileName)) > 0)
                    {
                        // The check is a substring match. For example, an existing
                        // "dump_crash123.zip" gives the list name "dump_crash123", which contains
                        // "crash123", so those dumps are not gathered again. Any earlier list
                        // whose name merely contains the prefix also counts as a match.
                        continue;
                    }
                    
                    // The "dump_" name becomes the zip name in ZipFiles, which makes the skip
                    // check above match on the next run.
                    var dumpLogList = new LogFileList() { FileListName = "dump_" + dumpTime2FileName };
                    // The wildcard after the prefix collects every part that shares it, hyphenated
                    // or not.
                    foreach (var dumpFile in userDir.GetFiles(dumpTime2FileName + "*.dmp"))
                    {
                        log.Info("Found dump=" + dumpFile.Name);
                        dumpLogList.Add(new LogFileInfo(dumpFile.FullName, dumpFile.Name, LogFileInfo.FileType.Dmp));
                    }

                    // Logs are matched by the same prefix but are read from logDir rather than
                    // userDir.
                    foreach (var logFile in logDir.GetFiles(dumpTime2FileName + "*.txt"))
                    {
                        log.Info("Found log=" + logFile.Name);
                        dumpLogList.Add(new LogFileInfo(logFile.FullName, logFile.Name, LogFileInfo.FileType.Log));
                    }

                    filesToUploadLists.Add(dumpLogList);
                }

                // Capture logs are added only when requested and when the count is at least one. A
                // count of zero or less adds none.
                if (uploadLogFiles && numberOfLogFilesToUpload > 0)
                {
                    var captureLogFileNames = new List<string>();
                    // Files are taken most recently accessed first, and names containing an
                    // underscore are not counted. The loop stops as soon as the requested number
                    // of base names is reached.
                    foreach (var file in logDir.GetFiles("y*.txt").OrderByDescending(file => file.LastAccessTime))
                    {
                        if (!file.Name.Contains("_"))
                        {
                            captureLogFileNames.Add(Path.GetFileNameWithoutExtension(file.Name));

                            if (captureLogFileNames.Count >= numberOfLogFilesToUpload)
                            {
                                break;
                            }
                        }
                    }

                    foreach (var captureLogFileName in captureLogFileNames)
                    {
                        //if this file has already been zipped, skip
                        if (filesToUploadLists.Count(u => u.FileListName.Contains(captureLogFileName)) > 0)
                        {
                            continue;
                        }

                        var captureLogList = new LogFileList() { FileListName = captureLogFileName ?? "" };
                        // The wildcard also pulls in files that start with the base name,
                        // including the underscored ones that were excluded when counting above.
                        foreach (var logFile in logDir.GetFiles(captureLogFileName + "*.txt"))
                        {
                            log.Info("Found log=" + logFile.Name);
                            captureLogList.Add(new LogFileInfo(logFile.FullName, logFile.Name, LogFileInfo.FileType.Log));
                        }

                        filesToUploadLists.Add(captureLogList);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the search early without being rethrown.
                log.Error("exception", ex);
            }

            return filesToUploadLists;
        }

        /// <summary>
        /// Produces a flat list of zip entries, one per input list that was packed successfully or
        /// was already a lone zip.
        /// </summary>
        public static LogFileList ZipFiles(List<LogFileList> filesToZip)
        {
            var compressedFileList = new LogFileList();
            log.Info("Compressing each set of dumps and logs");
            //create a zipFile list for each dump/log pair
            foreach (var fileList in filesToZip)
            {
                //if single file in list is a zip, skip
                if (fileList.Count() == 1 && fileList.First().LogFileType == LogFileInfo.FileType.Zip)
                {
                    // A list that holds only an existing zip is passed through as-is, without
                    // being repacked.
                    log.Info(Path.GetFileName(fileList.First().LocalPath) + " is already compressed");
                    compressedFileList.Add(fileList.First());
                    continue;
                }
              
                //add them to a zip
                var zipFileName = Path.Combine(userDir.FullName, fileList.FileListName + ".zip");
                // The archive is named after FileListName and placed in userDir. For example,
                // "dump_crash123" becomes userDir/dump_crash123.zip.
                log.Info("Creating " + Path.GetFileName(zipFileName));
                try
                {
                    // The old file is removed first so the archive starts empty instead of being
                    // opened and added to.
                    if (File.Exists(zipFileName))
                    {
                        File.Delete(zipFileName);
                    }

                    using (ZipFile currentZip = new ZipFile(zipFileName))
                    {
                        foreach (var file in fileList)
                        {
                            log.Info("Adding " + Path.GetFileName(file.LocalPath) + " to " + Path.GetFileName(zipFileName));
                            currentZip.AddFile(file.LocalPath, string.Empty); //empty string means root in the zip.  If it is ever needed define a folder
                        }
                        log.Info("Done adding files to " + Path.GetFileName(zipFileName));
                        // Nothing is written to disk until Save.
                        currentZip.Save();
                    }
                    // Reached only after Save succeeds, so a list that fails to pack adds no
                    // entry.
                    compressedFileList.Add(new LogFileInfo(zipFileName, Path.GetFileName(zipFileName), LogFileInfo.FileType.Zip)); 

                    //delete residual dumps
                    foreach (var fileToDelete in fileList.Where(f => f.LogFileType == LogFileInfo.FileType.Dmp))
                    {
                        // Only dumps are deleted; logs stay in logDir. A failure here leaves the
                        // zip already in the result.
                        log.Info("Deleting " + Path.GetFileName(fileToDelete.LocalPath));
                        File.Delete(fileToDelete.LocalPath);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one list is logged and the loop continues with the next.
                    log.Error("exception", ex);
                }
            }
            return compressedFileList;
        }

        /// <summary>
        /// Each file is uploaded to its own URL and moved only if that upload succeeded. The
        /// server, customer, user and OID root are passed through to the URL builder.
        /// </summary>
        public static void UploadFiles(LogFileList filesToUpload, string fdUsername, string customer, string server, string authorOidRoot)
        {
            try
            {
                var logFileName = Environment.MachineName;
                log.Info(string.Format("Uploading {0} zips to {1}", filesToUpload.Count(), server));
                // With no server, the method returns before any upload, and every file stays where
                // it is. The count is still logged above.
                if (string.IsNullOrWhiteSpace(server))
                {
                    return;
                }

                foreach (var file in filesToUpload)
                {
                    var url = file.BuildUploadUrl(server, customer, fdUsername, file.Filename, authorOidRoot);
                    try
                    {
                        UploadFile(file, url);
                    }
                    catch (Exception)
                    {
                        // UploadFile has already logged the exception; the file stays in place
                        // so a later run offers it again.
                        continue;
                    }
                    // This is reached only when UploadFile did not throw.
                    MoveUploadedFile(file);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Logs the URL's hash rather than the URL itself. The null-conditional gives an empty
        /// value when the URL is null. Exceptions are rethrown so the caller can skip the move.
        /// </summary>
        private static void UploadFile(LogFileInfo file, string url)
        {
            log.Info(string.Format("Uploading file {0} to url hash={1}", file.LocalPath, url?.GetHashCode()));
            
            try
            {
                using (var client = new WebClient())
                {
                    // WebClient.UploadFile sends the file with POST. The Uri constructor throws on
                    // a null or malformed URL, and that lands in the catch below.
                    client.UploadFile(new Uri(url), file.LocalPath);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Moves the file into an "uploaded" folder next to it. For zips this is userDir/uploaded,
        /// the folder trimmed by DeleteOldUploadedFiles. Errors are logged and not rethrown.
        /// </summary>
        private static void MoveUploadedFile(LogFileInfo fileToMove)
        {
            try
            {
                log.Info("Moving file=" + Path.GetFileName(fileToMove.LocalPath) + " to uploaded directory");
                var fileInfo = new FileInfo(fileToMove.LocalPath);
                // The path is joined with "/" directly, matching the Unix-style paths in userDir.
                var directoryRelativeToFile = fileInfo.DirectoryName + "/uploaded";
                if (!Directory.Exists(directoryRelativeToFile))
                {
                    Directory.CreateDirectory(directoryRelativeToFile);
                }

                var newFileName = directoryRelativeToFile + "/" + fileInfo.Name;
                if (File.Exists(newFileName))
                {
                    // A file with the same name is removed first, so the newer copy replaces it.
                    File.Delete(newFileName);
                }

                fileInfo.MoveTo(newFileName);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Moves zips and dumps that have sat in userDir for over seven days into userDir/uploaded,
        /// whether or not they were uploaded. Logs are not touched.
        /// </summary>
        public static void CopyOldFilesToUploadedDirectory()
        {
            try
            {
                //make uploaded dir
                var uploadedDir = new DirectoryInfo(Path.Combine(userDir.FullName, "uploaded"));
                if (!Directory.Exists(uploadedDir.FullName))
                {
                    Directory.CreateDirectory(uploadedDir.FullName);
                }

                //zips
                var maxDaysToKeepUnuploadedFiles = 7;
                // Age is measured from creation time in UTC. For example, a file created 8 days
                // ago is moved and one created 6 days ago stays.
                var zipsOlderThanMaxDays = userDir.GetFiles("*.zip").Where(f => DateTime.UtcNow - f.CreationTimeUtc > TimeSpan.FromDays(maxDaysToKeepUnuploadedFiles));
                foreach (var zipFile in zipsOlderThanMaxDays)
                {
                    try
                    {
                        log.Info(string.Format("Copying {0} to uploaded directory because it is older than {1} days", Path.GetFileName(zipFile.FullName), maxDaysToKeepUnuploadedFiles));
                        var zipFileNewName = Path.Combine(uploadedDir.FullName, Path.GetFileName(zipFile.FullName));
                        if (File.Exists(zipFileNewName))
                        {
                            File.Delete(zipFileNewName);
                        }
                        // The target is deleted just before this because the move fails if a file
                        // with that name already exists.
                        File.Move(zipFile.FullName, zipFileNewName);
                    }
                    catch (Exception ex)
                    {
                        log.Error("exception", ex);
                    }
                }

                //dump files
                var dumpFilesOlderThanMaxDays = userDir.GetFiles("*.dmp").Where(f => DateTime.UtcNow - f.CreationTimeUtc > TimeSpan.FromDays(maxDaysToKeepUnuploadedFiles));
                // Dumps are handled the same way as zips, each in its own try, so one failure
                // doesn't stop the rest.
                foreach (var dumpFile in dumpFilesOlderThanMaxDays)
                {
                    try
                    {
                        log.Info(string.Format("Copying {0} to uploaded directory because it is older than {1} days", Path.GetFileName(dumpFile.FullName), maxDaysToKeepUnuploadedFiles));
                        var dumpFileNewName = Path.Combine(uploadedDir.FullName, Path.GetFileName(dumpFile.FullName));
                        if (File.Exists(dumpFileNewName))
                        {
                            File.Delete(dumpFileNewName);
                        }
                        File.Move(dumpFile.FullName, Path.Combine(uploadedDir.FullName, Path.GetFileName(dumpFile.FullName)));
                    }
                    catch (Exception ex)
                    {
                        log.Error("exception", ex);
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error("exception", ex);
            }
        }

        /// <summary>
        /// Keeps only the ten newest files, by creation time, in userDir/uploaded.
        /// </summary>
        public static void DeleteOldUploadedFiles()
        {
            try
            {
                var maxUploadedFilesToKeep = 10;
                // If the folder doesn't exist, GetFiles throws, and the outer catch logs it.
                var uploadedFileDirectoryInfo = new DirectoryInfo($"{userDir.FullName}/{"uploaded"}");
                var uploadedFilesCount = 0;
                // Sorted newest first, so indexes 0..9 are the ten
                // newest files and everything from index 10 on is older and gets deleted.
                var newestToOldestUploadedFileInfos = uploadedFileDirectoryInfo.GetFiles().OrderByDescending(file => file.CreationTimeUtc).ToList();
                // The counter ends up equal to the number of files in the list.
                newestToOldestUploadedFileInfos.ForEach(file => { uploadedFilesCount++; });
                if (uploadedFilesCount > maxUploadedFilesToKeep)
                {
                    log.Info(string.Format("Deleting oldest uploaded files because uploadedFilesCount({0}) > maxUploadedFilesToKeep({1})", uploadedFilesCount, maxUploadedFilesToKeep));

                    // For example, 13 files give indexes 10, 11 and 12, which are the three
                    // oldest.
                    for (var i = maxUploadedFilesToKeep; i < uploadedFilesCount; ++i)
                    {
                        try
                        {
                            log.Info("Deleting file=" + newestToOldestUploadedFileInfos[i].Name);
                            // Each delete has its own try, so a failed delete doesn't stop the
                            // remaining ones.
                            newestToOldestUploadedFileInfos[i].Delete();
                        }
                        catch (Exception ex)
                        {
                            log.Error("exception", ex);
                        }
                    }
                }
                else
                {
                    log.Info(string.Format("Not deleting any uploaded files because uploadedFilesCount({0}) <= maxUploadedFilesToKeep({1})", uploadedFilesCount, maxUploadedFilesToKeep));
                }
            }
            catch (Exception ex)
            {
                log.Error("exception", ex);
            }
        }
    }
}
