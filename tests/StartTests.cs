/*
 * Checks that the window named by App.xaml's StartupUri is compiled into the program. It reads
 * App.xaml from the source tree, turns the URI into the lowercase .baml resource name WPF loads,
 * and looks for that name among the keys of the assembly's g.resources.
 */
using System;
using System.Collections;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

namespace VelviTecPro.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheWindowThatAppXamlStartsIsACompiledPage()
        {
            string appXaml = System.IO.Path.Combine(SourceFolder(), "..", "VelviTecPro", "src", "App.xaml");
            string startupUri = (string)XDocument.Load(appXaml).Root.Attribute("StartupUri");

            // WPF resolves the StartupUri against the application's root and loads the page compiled there.
            string page = new Uri(new Uri("http://application/"), startupUri).AbsolutePath.TrimStart('/').ToLowerInvariant();
            // Swaps the extension, so "Views/Main.xaml" becomes "views/main.baml". The path must
            // end in ".xaml", or the cut drops the wrong five characters.
            string baml = page.Substring(0, page.Length - ".xaml".Length) + ".baml";

            var program = typeof(VelviTecPro.Properties.Settings).Assembly;
            using (var reader = new ResourceReader(program.GetManifestResourceStream("VelviTecPro.g.resources")))
                Assert.Contains(baml, reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time, so App.xaml is found
        /// from the source tree rather than the build output folder.
        /// </summary>
        private static string SourceFolder([CallerFilePath] string path = null)
        {
            return System.IO.Path.GetDirectoryName(path);
        }
    }
}
