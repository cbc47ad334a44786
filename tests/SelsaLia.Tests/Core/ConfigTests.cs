using System;
using System.IO;
using Configuration.Core;
using DesktopDictation.Config;
using Xunit;

namespace SelsaLia.Tests.Core
{
    /// <summary>
    /// AppSettings and FileSystem are static, so every test touching them shares the "settings"
    /// collection, whose tests xUnit runs one after another.
    /// </summary>
    [Collection("settings")]
    public class ConfigTests
    {
        [Fact]
        public void CommandLineAndLayeredConfigsResolveAndLocalChangesAreSaved()
        {
            // Drops the layers an earlier test left in the static settings.
            AppSettings.Reset();
            // The first element is the program path and is not read as an action.
            var args = new CommandLineArgs(new[] { "/Applications/SelsaLia", "--HideUIOnStartup", "--AppSettingsJson", "{\"Cmd.Key\": \"from command line\", \"Shared\": \"cmd\"}" });
            Assert.True(args.HideUIOnStartup);
            // --HideUIOnStartup on its own also turns on NoSplash.
            Assert.True(args.NoSplash);

            AppSettings.LoadLocalConfigs("<AppSettings><config key='Shared' value='local'/><lockedConfig key='Locked' value='local'/><config key='Open' value='local'/></AppSettings>");
            AppSettings.LoadCommandLineArgs(args.AppSettingsJson);
            // The command line wins over local configs. A lockedConfig wins over the server, while
            // a plain local config yields to it.
            AppSettings.LoadServerConfigs("<AppSettings><config key='Locked' value='server' group='g'/><config key='Open' value='server' group='g'/></AppSettings>");

            // Keys match in any case, so "cmd.key" finds "Cmd.Key".
            Assert.Equal("from command line", AppSettings.Get("cmd.key"));
            Assert.Equal("cmd", AppSettings.Get("Shared"));
            Assert.Equal("local", AppSettings.Get("Locked"));
            Assert.Equal("server", AppSettings.Get("Open"));
            // A missing key gives back the default passed in.
            Assert.Equal(7, AppSettings.Get("Missing", 7));

            // The remote client's settings are found by any case of their keys; without a server
            // file the server layer is gone again.
            AppSettings.SetFDClientConfigs(new System.Collections.Generic.Dictionary<string, string> { ["Client.Key"] = "client" });
            Assert.Equal("client", AppSettings.Get("Client.Key"));
            AppSettings.DeleteServerConfig();
            AppSettings.LoadServerConfigs();
            Assert.Equal("local", AppSettings.Get("Open"));

            // Set returns true only when the value changes. Setting the same value again returns
            // false, and the value is still written to the local config file.
            Assert.True(AppSettings.Set("Saved", "yes"));
            Assert.False(AppSettings.Set("Saved", "yes"));
            Assert.Contains("key=\"Saved\" value=\"yes\"", File.ReadAllText(AppSettings.GetLocalConfigFileName()));
        }

        [Fact]
        public void UnknownCommandLineActionsAreSkippedAndValuesSplit()
        {
            // --bogus is not a known action and is skipped. The words after --signin belong to it
            // until the next "--".
            var args = new CommandLineArgs("SelsaLia --bogus --signin user secret --quit");

            Assert.Equal(new[] { "user", "secret" }, args.CommandLineArguments[CmdLineAction.signin]);
            Assert.True(args.ActionQuit);
            Assert.Equal(2, args.CommandLineArguments.Count);
            // The signin values must not appear in ToString, since the second one is a password.
            Assert.DoesNotContain("secret", args.ToString());
            // Text with no "--" at all yields ActionNone.
            Assert.True(new CommandLineArgs("no dashes here").ActionNone);
        }

        [Fact]
        public void DataFoldersAreCreatedWhereThePathsPoint()
        {
            // The cast holds only if the test setup put a TestPaths in FileSystem.Paths. Every
            // expected location comes from it.
            var paths = (TestPaths)FileSystem.Paths;
            // Portable mode is static, so the finally turns it off again for later tests.
            FileSystem.RunningInPortableMode = false;
            try
            {
                Assert.Equal(paths.UserDataDirectory, FileSystem.UserDataDirectory);
                Assert.True(Directory.Exists(paths.UserDataDirectory));
                Assert.Equal(Path.Combine(paths.UserDataDirectory, "logs"), FileSystem.LogsDirectory);
                Assert.Equal(paths.ProgramDataDirectory, FileSystem.ProgramDataDirectory);

                // A portable install must ship its program data.
                FileSystem.RunningInPortableMode = true;
                // Until the portable program data folder exists with a file in it, asking for the
                // folder throws.
                Assert.Throws<InvalidOperationException>(() => FileSystem.ProgramDataDirectory);
                Directory.CreateDirectory(paths.PortableProgramDataDirectory);
                File.WriteAllText(Path.Combine(paths.PortableProgramDataDirectory, "resources.txt"), "x");
                Assert.Equal(paths.PortableProgramDataDirectory, FileSystem.ProgramDataDirectory);
                // In portable mode the user data path ends with a "/".
                Assert.Equal(paths.PortableUserDataDirectory + "/", FileSystem.UserDataDirectory);
            }
            finally
            {
                FileSystem.RunningInPortableMode = false;
            }
        }
    }
}
