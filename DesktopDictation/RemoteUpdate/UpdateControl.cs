/*
 * Tracks which program version and folder are in use for remote updates. AssemblyVersion is a
 * serializable four-field copy of System.Version that converts implicitly both ways.
 * RemoteUpdateProperties reads the entry assembly's file version and directory once in its static
 * constructor; UpdateExeVersionIfMatched can then redirect both to a complete matching folder
 * under an updates directory, and FDConnectUpdateZip follows the current ExeVersion.
 */
using System;
using System.Diagnostics;
using System.IO;

using log4net;

namespace RemoteUpdate
{
	[Serializable]
	public class AssemblyVersion
	{
		public int Major;
		public int Minor;
		public int Build;
		public int Revision;

		public AssemblyVersion()
		{
		}

		public AssemblyVersion(Version version)
		{
			Major = version.Major;
			Minor = version.Minor;
			Build = version.Build;
			Revision = version.Revision;
		}

		public static implicit operator AssemblyVersion(Version version)
		{
			return new AssemblyVersion(version);
		}

		/// <summary>
		/// Version's four-argument constructor rejects negative parts, so an AssemblyVersion made
		/// from new Version("1.2"), whose Build and Revision are -1, throws
		/// ArgumentOutOfRangeException when converted back.
		/// </summary>
		public static implicit operator Version(AssemblyVersion version)
		{
			return new Version(version.Major, version.Minor, version.Build, version.Revision);
		}
	}

	public interface IUpdateControl
	{
		string GetRequiredFilesXml();
		AssemblyVersion LoadVersion(AssemblyVersion version);
		bool BeginUpdate(string filename);
		long GetUpdateProgress();
		void ContinueUpdate(byte[] data);
		bool EndUpdate(byte[] checksum);
		bool RemoveUpdate(string filename);
		string GetLastError();
	}

	public static class RemoteUpdateProperties
	{
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static Version ExeVersion;
		public static string ExePath;
		public static string FDConnectUpdateZip
		{
			get { return string.Format("FDConnectUpdate-{0}.zip", ExeVersion); }
		}

		static RemoteUpdateProperties()
		{
			try
			{
				var assembly = System.Reflection.Assembly.GetEntryAssembly();
				ExeVersion = GetAssemblyFileVersion(assembly.Location);
				ExePath = Path.GetDirectoryName(assembly.Location);
			}
			catch(Exception e)
			{
				// A failure here, such as an unparsable file version, is only logged, leaving
				// ExeVersion and ExePath null.
				_log.Warn(e);
			}
			_log.InfoFormat("ExeVersion {0} at {1}", ExeVersion, ExePath);
		}

		public static void UpdateExeVersionIfMatched(string updatesPath, Version requestedVersion)
		{
			// either requested version not specified or it matches the version of the running assembly
			if (requestedVersion == null || requestedVersion == ExeVersion)
			{
				_log.Info($"Requested FDConnectVersion {requestedVersion}; using installed version {ExeVersion} at {ExePath}");
				return;
			}

			// check for an updated version of FDConnect that exists locally
			foreach (var path in Directory.GetDirectories(updatesPath))
			{
				try
				{
					var folder = Path.GetFileName(path);
					var version = new Version(folder);
					_log.InfoFormat("Found update folder {0}", folder);

					// if this version of FDConnect is the one requested and is complete, then use it
					if (version == requestedVersion)
					{
						// A matching folder without FDConnect.exe is treated as incomplete and
						// deleted, and the search continues with the remaining folders.
						if (File.Exists(Path.Combine(path, "FDConnect.exe")))
						{
							ExeVersion = version;
							ExePath = path;
							_log.Info($"Found requested FDConnectVersion {ExeVersion} at {ExePath}");
							return;
						}
						DeleteOldUpdate(path);
					}
				}
				catch (Exception e)
				{
					_log.WarnFormat("{0} is not an update folder: {1}, {2}", path, e.GetType(), e.Message);
				}
			}

			// Reached when no complete matching folder exists; ExeVersion and ExePath keep their
			// prior values.
			_log.InfoFormat("Requested FDConnectVersion {0} not found; using FDConnectVersion {1} at {2}", requestedVersion, ExeVersion, ExePath);
		}

		private static void DeleteOldUpdate(string path)
		{
			try
			{
				_log.InfoFormat("Deleting old update {0}", path);
				// Deletes recursively; any error is logged and swallowed so one undeletable folder
				// does not stop the search.
				Directory.Delete(path, true);
			}
			catch (Exception e)
			{
				_log.WarnFormat("{0} error deleting old update {1}: {2}", e.GetType(), path, e.Message);
			}
		}

		private static Version GetAssemblyFileVersion(string assemblyFilePath)
		{
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assemblyFilePath);
			return new Version(versionInfo.FileVersion);
		}
	}
}
