/*
 * Computes the default base folders from this assembly's location and the Windows special folders,
 * including a portable layout derived from where the executable folder sits.
 */
using System;
using System.IO;

namespace Configuration.Core
{
	public class FileSystemPaths : IFileSystemPaths
	{
		public virtual string AssemblyDirectory { get { return Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(FileSystem)).Location); } }

		/// <summary>
		/// GetExecutingAssembly returns the assembly holding this class, not the process entry
		/// executable.
		/// </summary>
		public virtual string ExecutableDirectory { get { return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); } }

		public virtual string LocalizationDirectory { get { return Path.Combine(ExecutableDirectory, "Localization"); } }

		public virtual string UserDataDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelreVan", "DesktopDictationClient"); } }

		public virtual string ProgramDataDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelreVan", "DesktopDictationClient"); } }

		public virtual string PortableUserDataDirectory
		{
			get
			{
				// Goes two levels above portable program data, e.g.
				// "D:\P\ProgramData\SelsaLiaClient" gives "D:\P\AppData\SelsaLiaClient".
				return Path.GetFullPath(Path.Combine(PortableProgramDataDirectory, @"..\..\AppData\SelsaLiaClient"));
			}
		}

		public virtual string PortableProgramDataDirectory
		{
			get
			{
				var executableDirectory = ExecutableDirectory;
				// These are case-sensitive substring checks on the whole path, with "Updater"
				// tested before "Install"; a path containing both takes the Updater branch.
				if (executableDirectory.Contains("Updater"))
				{
					return Path.GetFullPath(Path.Combine(executableDirectory, @"..\"));
				}
				if (executableDirectory.Contains("Install"))
				{
					// From an install folder, goes up two levels and into the sibling
					// ProgramData\SelsaLiaClient.
					return Path.GetFullPath(Path.Combine(executableDirectory, @"..\..\ProgramData\SelsaLiaClient"));
				}
				return Path.GetFullPath(Path.Combine(executableDirectory, @"..\..\"));
			}
		}
	}
}
