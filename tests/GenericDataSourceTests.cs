/*
 * Tests how GenericDataSource splits and joins PathAndFileName, and the description text it gives
 * for each type code.
 */
using RalteVia.DataSources;
using Xunit;

namespace VelviTecPro.Tests
{
    public class GenericDataSourceTests
    {
        [Fact]
        public void PathAndFileNameSplitsAndJoins()
        {
            var source = new GenericDataSource();
            // Setting the value splits it into folder (Parameter1) and file name (Parameter2), and
            // reading it joins them again with a backslash.
            source.PathAndFileName = System.IO.Path.Combine("data", "list.csv");
            Assert.Equal("data", source.Parameter1);
            Assert.Equal("list.csv", source.Parameter2);
            Assert.Equal(@"data\list.csv", source.PathAndFileName);
        }

        [Theory]
        [InlineData("CSV", "CSV File")]
        [InlineData("fldr", "Folder")]
        [InlineData("KSDP", "Keystroke Data Port")]
        [InlineData("KSCD", "Keystroke Customer Display")]
        [InlineData("SCS", "Serial Scale")]
        [InlineData("KSOF", "Keystroke Scale Out")]
        [InlineData("PC", "Poker Clock")]
        [InlineData("CALC", "Calculation")]
        [InlineData("ADO", "Database")]
        [InlineData("XYZ", "XYZ")]
        [InlineData(null, "")]
        public void DescriptionGivesEachTypeCodesText(string type, string text)
        {
            Assert.Equal(text, new GenericDataSource { Type = type }.Description);
        }
    }
}
