/*
 * Checks once, when constructed, whether the Echo component DLL sits in a CAPD subfolder of the
 * executable's directory. If it does, FolderDir is set to that folder and the DLL's file version
 * is logged; otherwise FolderDir stays null, so callers must check it before use.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Configuration.Core;
using log4net;

namespace SelsaLia.Core.Echo
{
    public class EchoAssemblyFolderResolver
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string EchoComponentDll = "Echo.Component.dll";
        public string FolderDir { get; private set; }

        public EchoAssemblyFolderResolver()
        {
            // The verbatim "CAPD\" gives a folder path ending in a backslash, and FolderDir keeps
            // that trailing separator.
            var segDefaultCapdLocation = Path.Combine(FileSystem.ExecutableDirectory, @"CAPD\");
            _log.Info($"Looking for Echo components in {segDefaultCapdLocation}.");
            if (File.Exists(Path.Combine(segDefaultCapdLocation, EchoComponentDll)))
            {
                FolderDir = segDefaultCapdLocation;
                LogEchoVersion();
            }
        }

        /// <summary>
        /// Called only after FolderDir has been set, because Path.Combine throws on a null
        /// FolderDir.
        /// </summary>
        private void LogEchoVersion()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(FolderDir, EchoComponentDll));
            _log.Info($"Echo version={info.FileVersion}");
        }
    }
}
