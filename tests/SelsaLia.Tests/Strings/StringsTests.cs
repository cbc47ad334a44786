using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace SelsaLia.Tests.Strings
{
    /// <summary>The program's strings, read from its own files.</summary>
    public class StringsTests
    {
        [Fact]
        public void EveryKeyAXamlFileOrTheCodeAsksForHasItsEnglishText()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SelsaLia.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var texts = JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(root, "ApplicationControl", "ResourceManagement", "Localization", "en.json")));

            // Each key with the file that asks for it; a key built from a prefix in code is not whole here.
            IEnumerable<(string Key, string File)> Keys(string files, string regex) =>
                Directory.GetDirectories(root, "0??_*").SelectMany(part => Directory.GetFiles(part, files, SearchOption.AllDirectories))
                    .SelectMany(file => Regex.Matches(File.ReadAllText(file), regex).Select(m => (m.Groups[1].Value, Path.GetRelativePath(root, file))));
            var used = Keys("*.xaml", @"\{\w+:Translate\s+([^}\s]+)\s*\}")
                .Concat(Keys("*.cs", @"Localization\s*\.\s*(?:Get|GetFormat)\s*\(\s*""([^""]+)""\s*[,)]"));
            // A key the code first asks Localization.Contains about is optional.
            var optional = Keys("*.cs", @"Localization\s*\.\s*Contains\s*\(\s*""([^""]+)""").Select(k => k.Key).ToList();

            var known = new HashSet<string>(texts.Keys.Concat(optional), StringComparer.OrdinalIgnoreCase);
            Assert.Empty(used.Where(k => !known.Contains(k.Key)).Select(k => k.Key + " (" + k.File + ")").Distinct());
        }
    }
}
