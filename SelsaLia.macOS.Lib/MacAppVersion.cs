/*
 * Reads the version and build from the main bundle's Info.plist keys. Builds the OS description
 * from three NSProcessInfo values joined by single spaces.
 */
using Foundation;
using SelsaLia.Contracts.UI;

namespace SelsaLia.macOS.Lib
{
	public class MacAppVersion : IAppVersion
	{
		public string GetVersion()
		{
			return NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString").ToString ();
		}

		public string GetBuild()
		{
			return NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString();
		}

		public string GetOSInfo()
		{
			return $"{NSProcessInfo.ProcessInfo.OperatingSystemName} {NSProcessInfo.ProcessInfo.OperatingSystemVersion} {NSProcessInfo.ProcessInfo.OperatingSystemVersionString}";
		}
	}
}
