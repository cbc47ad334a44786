using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core
{
    /// <summary>
    /// The installed applications a command or command group can be limited to, by id. On macOS
    /// these are the application bundles in the system's and the user's Applications folders.
    /// </summary>
    public class ApplicationListLoader
    {
        private static readonly string[] ApplicationFolders =
        {
            "/Applications",
            "/System/Applications",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Applications")
        };

        public Dictionary<string, MacroApplication> Applications { get; } = new Dictionary<string, MacroApplication>();

        /// <summary>
        /// Reads the list again; folders that do not exist are skipped.
        /// </summary>
        public void Initialize()
        {
            Applications.Clear();
            foreach (var bundle in ApplicationFolders.Where(Directory.Exists).SelectMany(f => Directory.EnumerateDirectories(f, "*.app")))
            {
                var name = Path.GetFileNameWithoutExtension(bundle);
                if (!Applications.ContainsKey(name))
                {
                    Applications[name] = new MacroApplication { Id = name, DisplayText = name, ProcessNames = new[] { name } };
                }
            }
        }
    }
}
