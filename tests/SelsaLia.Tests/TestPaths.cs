using System;
using System.IO;
using System.Runtime.CompilerServices;
using Configuration.Core;
using Xunit;

namespace SelsaLia.Tests
{
    /// <summary>
    /// Points the program's data folders at a temporary folder, as the macOS host points them at its
    /// own through FileSystem.Paths, before anything reads a setting.
    /// </summary>
    public class TestPaths : FileSystemPaths
    {
        // A new folder for each run: a fresh machine repeats process ids, so a folder named after one
        // may hold an earlier run's files.
        public static readonly string Root = Directory.CreateTempSubdirectory("SelsaLiaTests-").FullName;

        public override string ProgramDataDirectory => Path.Combine(Root, "ProgramData");
        public override string UserDataDirectory => Path.Combine(Root, "UserData");
        public override string PortableProgramDataDirectory => Path.Combine(Root, "Portable", "ProgramData");
        public override string PortableUserDataDirectory => Path.Combine(Root, "Portable", "AppData");

        [ModuleInitializer]
        internal static void Init()
        {
            FileSystem.Paths = new TestPaths();
        }
    }

    // AppSettings and FileSystem are static: tests that change them run one at a time.
    [CollectionDefinition("settings", DisableParallelization = true)]
    public class SettingsCollection
    {
    }
}
