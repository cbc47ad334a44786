/*
 * Reports hardware, operating system and network facts about this Mac as strings. CPU details come
 * from sysctlbyname in libSystem, and memory, host and OS details come from NSProcessInfo. The two
 * network properties match interfaces against the local address that IpAddress finds. Most failed
 * lookups give an empty string rather than throwing.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using SelsaLia.Core;
using Foundation;
using log4net;

namespace SelsaLia.macOS.Lib
{
	public class MacBenchmark :IBenchmark
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Ansi)]
		private static extern int sysctlbyname([MarshalAs(UnmanagedType.LPStr)] string property, byte[] buffer, ref IntPtr length, IntPtr newValue, IntPtr newLen);

		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Ansi)]
		private static extern int sysctlbyname([MarshalAs(UnmanagedType.LPStr)] string property, out long value, ref IntPtr length, IntPtr newValue, IntPtr newLen);

		public string CpuName
		{
			get
			{
				// The brand string may be unavailable (null), and then only the hw.machine model
				// is returned; otherwise the result is the name followed by the model in
				// parentheses.
				string name = GetSystemProperty("machdep.cpu.brand_string");
				string model = GetSystemProperty("hw.machine");

				if (!string.IsNullOrEmpty(name))
				{
					return $"{name} ({model})";
				}

				return model;
			}
		}

		public string CpuSpeed
		{
			get
			{
				return GetCpuFrequency();
			}
		}

		public string PassMark
		{
			get
			{
				return string.Empty;
			}
		}
		public string IpAddress
		{
			get
			{
				try
				{
					// Connecting a UDP socket sends nothing; it only makes the OS choose a route,
					// so LocalEndPoint shows the IPv4 address of the interface it would use. Any
					// failure is logged and gives an empty string.
					using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
					{
						socket.Connect("203.0.113.10", 65530);
						return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
					}
				}
				catch (Exception e)
				{
					_log.Warn("Failed to get preferred local IP", e);
				}
				return string.Empty;
			}
		}

		public string MachineName
		{
			get
			{
				return NSProcessInfo.ProcessInfo.HostName;
			}
		}

		public string TotalMemory
		{
			get
			{
				// Physical memory in bytes, as a decimal string.
				return NSProcessInfo.ProcessInfo.PhysicalMemory.ToString();
			}
		}

		public string OSName
		{
			get
			{
				return "macOS " + NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
			}
		}

		public int CpuCores
		{
			get
			{
				return (int)NSProcessInfo.ProcessInfo.ProcessorCount;
			}
		}

		public string NetworkType
		{
			get
			{
				try
				{
					foreach (var i in NetworkInterface.GetAllNetworkInterfaces())
					{
						// Returns the type of the first interface that is up, is not loopback, is
						// not type 131 and holds the address IpAddress reports; IpAddress opens a
						// new socket on every check.
						if (i.NetworkInterfaceType != NetworkInterfaceType.Loopback && (int)i.NetworkInterfaceType != 131 && i.OperationalStatus == OperationalStatus.Up)
						{
							bool isConnected = i.GetIPProperties().UnicastAddresses.FirstOrDefault(x => x.Address.ToString() == this.IpAddress) != null;
							if (isConnected)
							{
								return i.NetworkInterfaceType.ToString();
							}
						}
					}
				}
				catch (Exception e)
				{
					_log.Warn("Failed to get network information", e);
				}

				return string.Empty;
			}
		}

		public string NetworkAdapterName
		{
			get
			{
				try
				{
					foreach (var i in NetworkInterface.GetAllNetworkInterfaces())
					{
						// Same matching as NetworkType, but returns the interface name.
						if (i.NetworkInterfaceType != NetworkInterfaceType.Loopback && (int)i.NetworkInterfaceType != 131 && i.OperationalStatus == OperationalStatus.Up)
						{
							bool isConnected = i.GetIPProperties().UnicastAddresses.FirstOrDefault(x => x.Address.ToString() == this.IpAddress) != null;
							if (isConnected)
							{
								return i.Name;
							}
						}
					}
				}
				catch (Exception e)
				{
					_log.Warn("Failed to get network information", e);
				}

				return string.Empty;
			}
		}

		private static string GetSystemProperty(string name)
		{
			IntPtr size = IntPtr.Zero;

			// The first call passes no buffer and only asks for the size, which counts the
			// trailing NUL, so a size of 1 means an empty value.
			if (sysctlbyname(name, null, ref size, IntPtr.Zero, IntPtr.Zero) < 0)
			{
				return null; // An error has occurred.
			}

			int nameLength = size.ToInt32();

			if (nameLength == 1)
			{
				return ""; // An empty name is not expected, but possible.
			}

			byte[] prop = new byte[nameLength];

			if (sysctlbyname(name, prop, ref size, IntPtr.Zero, IntPtr.Zero) < 0)
			{
				return null; // An error has occurred.
			}

			// The trailing NUL is dropped: for "arm64" the size is 6, six bytes are read and the
			// first five are decoded.
			return Encoding.ASCII.GetString(prop, 0, nameLength - 1);
		}

		private static string GetCpuFrequency()
		{
			IntPtr size = (IntPtr)sizeof(long);
			long freq;

			if (sysctlbyname("hw.cpufrequency_max", out freq, ref size, IntPtr.Zero, IntPtr.Zero) < 0)
			{
				return string.Empty;
			}

			// Divides hertz by 1e9 and formats with "N" (two decimals, current culture), so
			// 2400000000 gives "2.40 GHz"; a failed read gives an empty string.
			return ((double)freq / 1000000000.0).ToString("N") + " GHz";
		}
	}
}
