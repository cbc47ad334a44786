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
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SelsaLiaTests-" + Environment.ProcessId);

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
