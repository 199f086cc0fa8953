/*
 * Tests the saved-file formats and path helpers: program and data-source files read back through
 * Encrypt and Decrypt, the folder prefix rules, macro parameter lookup by type, and XML
 * serialization of a timer interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RalteVia;
using RalteVia.DataSources;
using VelviTecPro.Helpers;
using VelviTecPro.Properties;
using Xunit;

namespace VelviTecPro.Tests
{
    // Tests that set Settings.Default share this collection, so they do not run in parallel.
    [Collection("Settings")]
    public class FileModelTests
    {
        // Writes obj as SaveQTPProgram/SaveQTPObject do: XML (UTF-8 writer, so it starts with
        // U+FEFF) through QTPFileOps.Encrypt, then a line break.
        private static void WriteQTPFile(string path, object obj)
        {
            var stream = new MemoryStream();
            new XmlSerializer(obj.GetType()).Serialize(new XmlTextWriter(stream, Encoding.UTF8), obj);
            string xml = new UTF8Encoding().GetString(stream.ToArray());
            // WriteLine adds the single trailing line break, so the encrypted text must itself
            // hold no line break; the Single assertion below checks this.
            using (var writer = new StreamWriter(path))
                writer.WriteLine(QTPFileOps.Encrypt(xml));
        }

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call makes a new folder
            // of its own.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ProgramFileReadsBackWithItsMembers()
        {
            string file = Path.Combine(NewFolder(), "Till.qtp");
            WriteQTPFile(file, new QTPProgram
            {
                ProgramFilePath = @"\Programs\Till.qtp", ProgramFileName = @"C:\P\Till.qtp",
                Path = "Till", EXE = "till.exe", ProcessName = "till", ShowWindow = false,
                Switches = "/x", KSTempFilePath = @"C:\Till\ks.tmp", StartMaximized = true
            });
            Assert.Single(File.ReadAllLines(file));

            // ReadAllText also passes the trailing line break to Decrypt.
            var program = (QTPProgram)TemplateHelpers.DeserializeQTPProgram(QTPFileOps.Decrypt(File.ReadAllText(file)));

            Assert.Equal(@"\Programs\Till.qtp", program.ProgramFilePath);
            Assert.Equal(@"C:\P\Till.qtp", program.ProgramFileName);
            // PathAndFileName joins Path and EXE with a backslash: "Till" and "till.exe" give
            // "Till\till.exe".
            Assert.Equal(@"Till\till.exe", program.PathAndFileName);
            Assert.Equal("till", program.ProcessName);
            Assert.False(program.ShowWindow);
            Assert.Equal("/x", program.Switches);
            Assert.Equal(@"C:\Till\ks.tmp", program.KSTempFilePath);
            Assert.True(program.StartMaximized);
            // ProgramHandle is never set, yet it reads "0" after loading.
            Assert.Equal("0", program.ProgramHandle);
        }

        [Fact]
        public void OpenDataSourceReadsAFileUnderTheProgramsFolder()
        {
            // OpenDataSource maps the "\Programs\" prefix onto this folder. FileName becomes the
            // folder plus "\Orders.qtpds", and the other members come from the file.
            Settings.Default.ProgramsFolder = NewFolder();
            WriteQTPFile(Path.Combine(Settings.Default.ProgramsFolder, "Orders.qtpds"),
                new GenericDataSource { Type = "CSV", Parameter1 = "orders.csv", HasColumnHeaders = true });

            var source = TemplateHelpers.OpenDataSource(@"\Programs\Orders.qtpds", null);

            Assert.Equal(Settings.Default.ProgramsFolder + @"\Orders.qtpds", source.FileName);
            Assert.Equal("CSV", source.Type);
            Assert.Equal("orders.csv", source.Parameter1);
            Assert.True(source.HasColumnHeaders);
        }

        [Fact]
        public void FolderRulesMapOnlyTheExactPrefix()
        {
            // Only the exact-case prefixes "\Templates\" and "\Programs\" are replaced, and only
            // the file name is kept after the folder: "\Templates\Sub\A.qtt" becomes "C:\T\A.qtt".
            // Paths whose prefix differs in case, and paths on other drives, come back unchanged.
            Settings.Default.TemplatesFolder = @"C:\T";
            Settings.Default.ProgramsFolder = @"C:\P";

            Assert.Equal(@"C:\T\A.qtt", TemplateHelpers.ConvertTemplateFolder(@"\Templates\Sub\A.qtt"));
            Assert.Equal(@"\templates\A.qtt", TemplateHelpers.ConvertTemplateFolder(@"\templates\A.qtt"));
            Assert.Equal(@"D:\x\A.qtt", TemplateHelpers.ConvertTemplateFolder(@"D:\x\A.qtt"));
            Assert.Equal(@"C:\P\B.qtp", TemplateHelpers.ConvertProgramFolder(@"\Programs\B.qtp"));
            Assert.Equal(@"\PROGRAMS\B.qtp", TemplateHelpers.ConvertProgramFolder(@"\PROGRAMS\B.qtp"));
            Assert.Equal(@"D:\x\B.qtp", TemplateHelpers.ConvertProgramFolder(@"D:\x\B.qtp"));
        }

        [Fact]
        public void GetMacroParameterByTypeCollectsOneTypeInAnyCase()
        {
            var action = new QTPMacroAction();
            // Each parameter is "type;value". The type matches without regard to case, and only
            // the second field is taken: "TEMPLATE;C.qtt;x" gives "C.qtt". A bare "template" with
            // no value is skipped, and so is the PROGRAM entry.
            action.Parameters.AddRange(new[] { "Template;A.qtt", "PROGRAM;B.qtp", "TEMPLATE;C.qtt;x", "template" });
            var def = new QTPMacroDef();
            def.Actions.Add(action);

            var found = TemplateHelpers.GetMacroParameterByType(new List<string>(), new List<QTPMacroDef> { def }, "template");

            Assert.Equal(new[] { "A.qtt", "C.qtt" }, found);
        }

        [Fact]
        public void TimerIntervalSurvivesXmlSerializer()
        {
            var serializer = new XmlSerializer(typeof(QTPTimer));
            var writer = new StringWriter();
            serializer.Serialize(writer, new QTPTimer { Name = "Clock", Interval = TimeSpan.FromSeconds(90) });

            var timer = (QTPTimer)serializer.Deserialize(new StringReader(writer.ToString()));

            // XmlSerializer writes a plain TimeSpan as an empty element. This checks that an
            // Interval element is written and that 90 seconds reads back intact.
            Assert.Contains("<Interval>", writer.ToString());
            Assert.Equal(TimeSpan.FromSeconds(90), timer.Interval);
        }
    }
}
