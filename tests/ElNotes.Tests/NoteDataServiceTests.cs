using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ElNotes.Storage;
using Xunit;

namespace ElNotes.Tests
{
    /// <summary>
    /// The folder store's categories file. Notes can't be used here: Note itself can't load under Mono.
    /// </summary>
    public class NoteDataServiceTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void WriteCategories(params string[] titles)
        {
            new XElement("categories", titles.Select((t, i) =>
                new XElement("category", new XAttribute("id", i + 1), new XAttribute("title", t))))
                .Save(Path.Combine(folder, "categories.txt"));
        }

        [Fact]
        public void CheckPassesWithTwoCategoriesAndDatesAreAddedToAnOldFile()
        {
            WriteCategories("All Categories", "Uncategorized");
            var ds = new NoteDataService(folder);

            Assert.True(ds.CheckDBData());
            Assert.Equal(new[] { "All Categories", "Uncategorized" }, ds.GetCategories().Select(c => c.Title));
            Assert.All(XElement.Load(Path.Combine(folder, "categories.txt")).Elements("category"),
                e => Assert.NotNull(e.Attribute("lastUpdate")));
        }

        [Fact]
        public void CheckFailsWithoutTheCategoriesFileOrWithOneCategory()
        {
            var ds = new NoteDataService(folder);
            Assert.False(ds.CheckDBData());

            WriteCategories("All Categories");
            Assert.False(ds.CheckDBData());
        }
    }
}
