/*
 * Supplies machine and user identity for this Mac. The logon name and host name are read once at
 * construction and returned as stored, the host type is always Dedicated and the VM USB info is
 * empty.
 */
using Configuration.Core;
using Foundation;
using ObjCRuntime;

namespace SelsaLia.macOS.Lib
{
	public class MacEnvironmentExt : IEnvironmentExt
	{
		private string _clientMachineName;
		private string _userName;

		public MacEnvironmentExt()
		{
			_userName = NSUserName;
			_clientMachineName = NSHost.Current.Name;
		}

		public static string NSUserName
		{
			// Wraps the NSString pointer returned by Foundation's NSUserName function.
			get { return (string)Runtime.GetNSObject<NSString>(_NSUserName()); }
		}

		[System.Runtime.InteropServices.DllImport(Constants.FoundationLibrary, EntryPoint = "NSUserName")]
		static extern System.IntPtr _NSUserName();

		public string GetClientMachineName()
		{
			return _clientMachineName;
		}

		public HostType GetHostType()
		{
			return HostType.Dedicated;
		}

		public string GetMachineLogonName()
		{
			return _userName;
		}

		public string GetVmUsbSplitInfo()
		{
			return string.Empty;
		}

		public string GetApplicationVersion()
		{
			// Reads two Info.plist keys, the short version and then the build number, giving for
			// example "2.1 (345)".
			return $"{NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString")} ({NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion")})";
		}
	}
}
