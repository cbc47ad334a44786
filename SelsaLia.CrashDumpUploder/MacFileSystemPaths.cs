/*
 * Supplies fixed macOS install paths to the shared FileSystemPaths settings.
 */
using Configuration.Core;

namespace SelsaLia.CrashDumpUploder
{
    public class MacFileSystemPaths : FileSystemPaths
    {
        public override string ProgramDataDirectory { get { return "/usr/local/share/WelreVan/DesktopDictationClient"; } }
        /// <summary>
        /// Both paths are absolute, and the localization folder sits inside the program data
        /// folder.
        /// </summary>
        public override string LocalizationDirectory { get { return "/usr/local/share/WelreVan/DesktopDictationClient/Localization"; } }
    }
}
