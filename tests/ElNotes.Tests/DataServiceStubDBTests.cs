using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ElNotes.Properties;
using Xunit;

namespace ElNotes.Tests
{
    /// <summary>
    /// The SQLite file store. Note rows are written with SQL: Note itself can't load under Mono.
    /// </summary>
    public class DataServiceStubDBTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eldb");

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(path);
        }

        private object Sql(string text, params object[] values)
        {
            using (var c = new SQLiteConnection("Data Source=" + path))
            using (var command = new SQLiteCommand(text, c))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                c.Open();
                return command.ExecuteScalar();
            }
        }

        private DataServiceStubDB NewStore()
        {
            var ds = new DataServiceStubDB(path);
            ds.CreateDBFile();
            return ds;
        }

        [Fact]
        public void FirstRunStoreAtTheSettingsPathHoldsTheTwoDefaultCategories()
        {
            string oldPath = Settings.Default.DBPath;
            Settings.Default.DBPath = path;
            try
            {
                var ds = new DataServiceStubDB();
                ds.CreateDBFile();

                Assert.Equal(new[] { "1 All Categories", "2 Uncategorized" }, ds.GetCategories().Select(c => c.Id + " " + c.Title));
                Assert.True(ds.CheckDBData());
            }
            finally
            {
                Settings.Default.DBPath = oldPath;
            }
        }

        [Fact]
        public void CheckFailsForAFileThatIsNotAStoreOrHoldsFewerThanTwoCategories()
        {
            File.WriteAllText(path, "not a store");
            Assert.False(new DataServiceStubDB(path).CheckDBData());

            File.Delete(path);
            NewStore();
            Sql("DELETE FROM Categories WHERE id=@p0", 2);
            Assert.False(new DataServiceStubDB(path).CheckDBData());
        }

        [Fact]
        public void CheckUpgradesAVersion0StoreWhichThenReadsBackItsCategories()
        {
            SQLiteConnection.CreateFile(path);
            Sql("CREATE TABLE Categories (id INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT);");
            Sql("CREATE TABLE Notes (id INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, categoryID INTEGER, title TEXT, body TEXT, lastUpdate TEXT, data BLOB);");
            Sql("INSERT INTO Categories(title) VALUES(@p0), (@p1)", "All Categories", "Uncategorized");
            Sql("INSERT INTO Notes(type, categoryID, title, body, lastUpdate) VALUES(0, 2, @p0, @p1, @p2)", "t", "b", "2020-01-02 03:04:05");
            var ds = new DataServiceStubDB(path);

            Assert.True(ds.CheckDBData());

            Assert.Equal(new[] { "All Categories", "Uncategorized" }, ds.GetCategories().Select(c => c.Title));
            Assert.Equal("2020-01-02 03:04:05", Sql("SELECT creationDate FROM Notes"));
            Assert.Equal(1L, Sql("PRAGMA user_version;"));
        }
    }
}
