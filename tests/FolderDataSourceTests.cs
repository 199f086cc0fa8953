/*
 * Tests the folder data source on a temp folder of seven small files with different extensions. It
 * covers which files each filter lists, index moves that wrap around, random index range,
 * re-reading the folder on a move, and a folder that does not exist. xUnit gives each test a fresh
 * folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using RalteVia;
using Xunit;

namespace VelviTecPro.Tests
{
    public class FolderDataSourceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fds-" + Guid.NewGuid().ToString("N"));

        public FolderDataSourceTests()
        {
            Directory.CreateDirectory(_folder);
            // The files are two templates, two images, one video, one audio file and one text file
            // that no filter lists.
            foreach (string name in new[] { "b.qtt", "a.qtt", "p.png", "c.jpg", "m.mp4", "s.mp3", "n.txt" })
                File.WriteAllText(Path.Combine(_folder, name), "x");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string[] Names(string filter)
        {
            // Names are sorted so that comparisons do not depend on the order the folder is listed
            // in.
            return new FolderDataSource(_folder, filter).FileItems.Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void EachFilterListsItsFiles()
        {
            Assert.Equal(new[] { "a.qtt", "b.qtt" }, Names("Templates"));
            Assert.Equal(new[] { "c.jpg", "p.png" }, Names("Images"));
            Assert.Equal(new[] { "m.mp4" }, Names("Videos"));
            // "All Media" takes images, video and audio but not templates or text. An unknown
            // filter name lists nothing.
            Assert.Equal(new[] { "c.jpg", "m.mp4", "p.png", "s.mp3" }, Names("All Media"));
            Assert.Empty(Names("Other"));
        }

        [Fact]
        public void NextAndPreviousWrapAroundAndCurrentItemIsThePath()
        {
            var source = new FolderDataSource(_folder, "Templates");
            string first = source.GetCurrentItem();
            Assert.Equal(source.FileItems[0].FilePath, first);
            Assert.True(File.Exists(first));

            // With two items, moving back from index 0 wraps to 1, and moving forward goes 0, then
            // 1, then back to 0.
            source.DecrementIndex();
            Assert.Equal(1, source.GetCurrentIndex);
            source.IncrementIndex();
            Assert.Equal(0, source.GetCurrentIndex);
            source.IncrementIndex();
            source.IncrementIndex();
            Assert.Equal(0, source.GetCurrentIndex);
            source.SetLastIndex();
            Assert.Equal(source.FileItems[1].FilePath, source.GetCurrentItem());
            source.SetFirstIndex();
            Assert.Equal(first, source.GetCurrentItem());
        }

        [Fact]
        public void RandomStaysInRange()
        {
            var source = new FolderDataSource(_folder, "All Media");
            for (int i = 0; i < 50; i++)
            {
                source.RandomIndex();
                Assert.InRange(source.GetCurrentIndex, 0, source.FileItems.Count - 1);
            }
        }

        [Fact]
        public void RefreshSeesAnAddedFile()
        {
            var source = new FolderDataSource(_folder, "Templates");
            // The file is added after the source is built. IncrementIndex re-reads the folder, so
            // the count rises to 3 without a new source.
            File.WriteAllText(Path.Combine(_folder, "c.qtt"), "x");
            source.IncrementIndex();
            Assert.Equal(3, source.FileItems.Count);
        }

        [Fact]
        public void MissingFolderGivesAnEmptyList()
        {
            // A missing folder throws nothing: the list is empty and the current item is "".
            var source = new FolderDataSource(Path.Combine(_folder, "none"), "Templates");
            Assert.Empty(source.FileItems);
            Assert.Equal("", source.GetCurrentItem());
        }
    }
}
