/*
 * Places program data, user data and localization files under one fixed system-wide directory,
 * with localization in a subfolder of the shared data folder.
 */
using Configuration.Core;

namespace SelsaLia.macOS.Lib
{
	public class MacFileSystemPaths : FileSystemPaths
	{
		public override string ProgramDataDirectory
		{
			get { return "/usr/local/share/WelreVan/DesktopDictationClient"; }
		}

		public override string LocalizationDirectory
		{
			get { return "/usr/local/share/WelreVan/DesktopDictationClient/Localization"; }
		}

		public override string UserDataDirectory
		{
			get { return "/usr/local/share/WelreVan/DesktopDictationClient"; }
		}
	}
}
