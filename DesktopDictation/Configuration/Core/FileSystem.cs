/*
 * Resolves where the client keeps executables, per-user data, machine-wide program data, shared
 * resources and localization files, and offers recursive copy and delete helpers. Base locations
 * come from a replaceable IFileSystemPaths, and Config.AppSettings values choose between the
 * portable and installed layouts. The user and program data getters create their folders on each
 * read. ShareableDataDirectory falls back to program data when the shared folder is missing or
 * unwritable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DesktopDictation;
using Config = DesktopDictation.Config;
using log4net;

namespace Configuration.Core
{
	public static class FileSystem
	{
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Set only by the static constructor; when true, LocalizationDirectory points into the
		/// source repository instead of the installed files.
		/// </summary>
		private static readonly bool _loadLocalizationResourcesFromRepoPath = false;
		private static string _localizationDirectory;
		private static IFileSystemPaths _paths;

		public const string LocalizationDirectoryName = "Localization";

		static FileSystem()
		{
			// ExecutableDirectory goes through Paths here, so this detection uses a default
			// FileSystemPaths; assigning Paths later does not rerun it.
			var processName = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();
			// Substring matches on the lowercased process name or the executable folder mark a
			// test run, and any match sets the repository-path flag.
			var isRunningUnitTests = processName.Contains("devenv") || processName.Contains("xdesproc");
			var isRunningTestAdapter = ExecutableDirectory.ToLower().Contains("shadowcopycache") || processName.Contains("resharper");
			_loadLocalizationResourcesFromRepoPath = isRunningUnitTests || isRunningTestAdapter;
		}

		public static bool RunningInPortableMode { get; set; }

		public static IFileSystemPaths Paths
		{
			// Created on first access; assigning null restores a fresh default on the next read.
			get { return _paths ?? (_paths = new FileSystemPaths()); }
			set { _paths = value; }
		}

		public static string AssemblyDirectory { get { return Paths.AssemblyDirectory; } }

		public static string ExecutableDirectory { get { return Paths.ExecutableDirectory; } }

		public static string VersionsDirectory { get { return Path.Combine(ProgramDataDirectory, "Versions"); } }

		public static string LogsDirectory { get { return Path.Combine(UserDataDirectory, "logs"); } }

		public static string UpdaterDirectory { get { return Path.Combine(ProgramDataDirectory, "Updater"); } }

		public static string VirtualProgFilesDirectory
		{
			// TrimStart removes the leading backslash, because Path.Combine would otherwise drop
			// the first part and return the rooted second one.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "\\VirtualStore\\Program Files (x86)\\WelreVan\\WelreVan SelsaLia".TrimStart('\\')); }
		}

		public static string VirtualProgDataDirectory
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "\\VirtualStore\\ProgramData\\WelreVan\\DesktopDictationClient".TrimStart('\\')); }
		}

		public static string UserDataDirectory
		{
			get
			{
				var userDataFolder = string.Empty;

				// Portable mode puts user data beside the portable program data unless
				// UseLocalAppDataCache sends it to the normal local app data folder.
				if (RunningInPortableMode && !Config.AppSettings.Get(Config.SettingKeys.UseLocalAppDataCache, false))
				{
					userDataFolder = Paths.PortableUserDataDirectory;
					// Appending "/" and then the machine name gives a per-device subfolder, e.g.
					// ".../SelsaLiaClient/PC01", when CacheAppDataPerDevice is on.
					userDataFolder += "/";
					if (!Config.AppSettings.Get(Config.SettingKeys.UseLocalAppDataCache, false) && Config.AppSettings.Get(Config.SettingKeys.CacheAppDataPerDevice, false))
					{
						userDataFolder += Environment.MachineName;
					}
				}
				else // Store LocalApplicationData under C:/User/{user}/AppData/Local/WelreVan
				{
					userDataFolder = Paths.UserDataDirectory;
				}
				// Runs on every read, so callers can write into the returned path without creating
				// it first.
				if (!Directory.Exists(userDataFolder)) { Directory.CreateDirectory(userDataFolder); }
				return userDataFolder;
			}
		}

		public static string ProgramDataDirectory
		{
			get
			{
				string programDataFolder = string.Empty;

				if (RunningInPortableMode)
				{
					programDataFolder = Paths.PortableProgramDataDirectory;
					// In portable mode the folder must already ship with resource files; a missing
					// or file-less folder throws instead of being created empty.
					if (!Directory.Exists(programDataFolder) || !Directory.GetFiles(programDataFolder).Any())
					{
						throw new InvalidOperationException(programDataFolder + " Directory should exist and have resource files available");
					}
				}
				else
				{
					programDataFolder = Paths.ProgramDataDirectory;
				}

				if (!Directory.Exists(programDataFolder)) { Directory.CreateDirectory(programDataFolder); }
				return programDataFolder;
			}
		}

		public static string ShareableDataDirectory
		{
			get
			{
				// Evaluated first, so in portable mode this getter throws whenever
				// ProgramDataDirectory throws, even when a shared folder is configured.
				string localProgramDataFolder = ProgramDataDirectory;
				var sharedResourcesDirectory = Config.AppSettings.Get(Config.SettingKeys.SharedResourcesDirectory, (string)null);
				if (string.IsNullOrWhiteSpace(sharedResourcesDirectory)) { return localProgramDataFolder; }
				if (!Directory.Exists(sharedResourcesDirectory))
				{
					_log.Warn("shared resource directory not available: " + sharedResourcesDirectory + "  Reverting to using local programdata dir instead");
					return localProgramDataFolder;
				}
				try
				{
					// A random name from 1 to 999 makes a clash with another client probing the
					// same share unlikely; writing and deleting it shows the folder is writable.
					var randomFileNumber = new Random().Next(1, 1000);
					var tmpFilePath = Path.Combine(sharedResourcesDirectory, $"writeTest{randomFileNumber}");
					File.WriteAllText(tmpFilePath, "write test");
					File.Delete(tmpFilePath);
					_log.Warn("using shared resource directory " + sharedResourcesDirectory);
					return sharedResourcesDirectory;
				}
				catch (Exception exc)
				{
					_log.Warn("shared resource directory available but failed write test: " + sharedResourcesDirectory
						+ "  Reverting to using local programdata dir instead", exc);
					return localProgramDataFolder;
				}
			}
		}

		public static string LocalizationDirectory
		{
			get
			{
				// Precedence: the explicit override, then the repository copy under test hosts,
				// then Paths.LocalizationDirectory.
				if (_localizationDirectory != null)
				{
					return _localizationDirectory;
				}
				if (_loadLocalizationResourcesFromRepoPath)
				{
					return Path.Combine(DesktopDictation.RepositoryPath.RepoPath, @"Client\Resources");
				}
				return Paths.LocalizationDirectory;
			}
		}

		public static void DeleteDirectory(string directory, bool recursive)
		{
			if (!recursive)
			{
				if (Directory.GetDirectories(directory).Any() || Directory.GetFiles(directory).Any()) { throw new InvalidOperationException("Directory is not empty, cannot be deleted"); }
				Directory.Delete(directory);
				return;
			}

			// Depth-first: each subfolder is emptied and removed before this folder's files are
			// deleted, so the final Directory.Delete sees an empty folder.
			foreach (var subDir in Directory.GetDirectories(directory)) { DeleteDirectory(subDir, recursive); }
			foreach (var file in Directory.GetFiles(directory)) { File.Delete(file); }
			Directory.Delete(directory);
		}

		public static bool HasDirectoryAccess(string path)
		{
			// Access means that writing, appending and deleting a probe file all succeed; any
			// exception is logged and gives false.
			var permissionsTestFile = Path.Combine(path, "permissionsTest.txt");
			try
			{
				File.WriteAllText(permissionsTestFile, "test");
				File.AppendAllText(permissionsTestFile, "append");
				File.Delete(permissionsTestFile);
				return true;
			}
			catch (Exception exc)
			{
				_log.Error(exc);
			}
			return false;
		}

		public static void CopyFile(FileInfo sourceFile, string destination, bool overwrite = true)
		{
			// destination can be existing file or dest directory
			var isDestPath = Path.HasExtension(destination);
			if (destination == null) { throw new ArgumentException("destPath can not be null", nameof(destination)); }
			// A destination with an extension is taken as a file path, otherwise as a folder:
			// "C:\out\a.txt" copies to that name, "C:\out" copies to "C:\out\<source name>", and a
			// folder named like "v1.2" counts as a file.
			var destFolder = (isDestPath ? Path.GetDirectoryName(destination) : destination) ?? string.Empty;
			if (!Directory.Exists(destFolder)) { Directory.CreateDirectory(destFolder); }
			var destFilePath = isDestPath ? destination : Path.Combine(destination, sourceFile.Name);
			sourceFile.CopyTo(destFilePath, overwrite);
		}

		public static void CopyDirectory(DirectoryInfo sourceDirectory, string destDirPath, bool overwrite = true)
		{
			if (!sourceDirectory.Exists) { throw new DirectoryNotFoundException("Could not find: " + sourceDirectory.FullName); }
			if (!Directory.Exists(destDirPath)) { Directory.CreateDirectory(destDirPath); }
			// With the trailing separator Path.HasExtension finds no extension, so CopyFile treats
			// the target as a folder even if its name contains a dot.
			destDirPath = AddTrailingDirectorySeperator(destDirPath);
			foreach (var subDir in sourceDirectory.GetDirectories())
			{
				var subDirDestPath = Path.Combine(destDirPath, subDir.Name);
				CopyDirectory(subDir, subDirDestPath, overwrite);
			}
			foreach (var sourceFile in sourceDirectory.GetFiles())
			{
				CopyFile(sourceFile, destDirPath, overwrite);
			}
		}

		public static string AddTrailingDirectorySeperator(string path)
		{
			// Strips any run of either separator and adds one, e.g. "C:\a//" becomes "C:\a\" on
			// Windows.
			return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		public static void UpdateLocalizationDirectory(string newAssemblyDirectory)
		{
			if (string.IsNullOrWhiteSpace(newAssemblyDirectory)) { throw new ArgumentException("Failed to update Localization Directory. newAssemblyDirectory cannot be null or white-space", nameof(newAssemblyDirectory)); }
			// This override remains in force until ResetLocalizationDirectory clears it, and it
			// wins over the test-host repository path.
			_localizationDirectory = Path.Combine(newAssemblyDirectory, LocalizationDirectoryName);
			_log.Info("Updating Localization Directory: " + _localizationDirectory);
		}

		public static void ResetLocalizationDirectory()
		{
			_localizationDirectory = null;
			_log.Info("Resetting Localization Directory");
		}
	}
}
