using ElNotes.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;


namespace ElNotes
{
    /// <summary>
    /// DBPath is the only state held between calls, because every method opens and disposes its own
    /// connection.
    /// </summary>
    public class DataServiceStubDB : IDataService
    {
        /// <summary>
        /// ConnectionString is rebuilt from this value on every use, so changing it sends all later
        /// calls to the new file.
        /// </summary>
        public string DBPath { get; set; }

        /// <summary>
        /// The version check runs only after the file passes validation. The return value depends
        /// only on that validation, because V0toV1_DBUpdate catches its own exceptions and the
        /// migration's outcome is never reported back.
        /// </summary>
        public bool CheckDBData()
        {
            if (CheckDBData(DBPath))
            {
                if (GetDBVersion() == 0)
                {
                    V0toV1_DBUpdate();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true only when the file exists, opens, has a Categories table and holds more
        /// than one category row. A missing table makes the query throw, and the catch turns that
        /// into false. It uses a bare "Data Source=" string instead of ConnectionString, so it can
        /// test any path, not just DBPath.
        /// </summary>
        public bool CheckDBData(string filePath)
        {
            if (File.Exists(filePath))
            {
                string strConn = @"Data Source=" + filePath;
                SQLiteCommand TestCmd;
                try
                {
                    using (SQLiteConnection c = new SQLiteConnection(strConn))
                    {
                        TestCmd = new SQLiteCommand("SELECT Count(*) FROM Categories;", c);
                        c.Open();
                        long categoryCount = (long)TestCmd.ExecuteScalar();
                        // A freshly seeded file holds "All Categories" and "Uncategorized", so the
                        // count is 2 and 2 > 1 passes. A file with a single category fails the
                        // check.
                        if (categoryCount > 1)
                            return true;
                    }
                }
                catch (Exception ex) { return false; }
            }
            return false;
        }
        /// <summary>
        /// Adds the date columns missing from a version-0 schema. It fills every category's dates
        /// with the current time and copies each note's lastUpdate into its creationDate.
        /// user_version is set to 1 only after all statements have run. If any statement throws,
        /// the catch ends the method and the version stays 0.
        /// </summary>
        private void V0toV1_DBUpdate()
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    c.Open();
                    var updatingComand = new SQLiteCommand("ALTER TABLE Categories ADD COLUMN creationDate TEXT;", c);
                    updatingComand.ExecuteNonQuery();
                    updatingComand = new SQLiteCommand("ALTER TABLE Categories ADD COLUMN lastUpdate TEXT;", c);
                    updatingComand.ExecuteNonQuery();
                    updatingComand = new SQLiteCommand("ALTER TABLE Notes ADD COLUMN creationDate TEXT;", c);
                    updatingComand.ExecuteNonQuery();
                    // The same command object is reused with new text. Only this statement needs
                    // the @dateNow parameter, so it is added at this point.
                    updatingComand.CommandText = "UPDATE Categories SET creationDate=@dateNow, lastUpdate=@dateNow;";
                    updatingComand.Parameters.Add("@dateNow", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                    updatingComand.ExecuteNonQuery();
                    updatingComand.CommandText = "UPDATE Notes SET creationDate=lastUpdate;";
                    updatingComand.ExecuteNonQuery();
                    SetDBVersion(1);
                }
            }
            catch (Exception ex) {  }
        }
        /// <summary>
        /// Reads SQLite's user_version header field, which comes back as a 64-bit integer and
        /// explains the cast to long. A file that was never stamped reports 0.
        /// </summary>
        private long GetDBVersion()
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                c.Open();
                var comand = new SQLiteCommand("PRAGMA user_version;", c);
                var result = comand.ExecuteScalar();
                return (long)result;
            }
        }
        private void SetDBVersion(int version)
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                c.Open();
                var comand = new SQLiteCommand($"PRAGMA user_version={ version };", c);
                comand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Pooling is on with up to 100 connections, so the open-per-call pattern used throughout
        /// this class can reuse pooled connections instead of reopening the file each time.
        /// </summary>
        public string ConnectionString { get { return "Data Source=" + DBPath + @";Version=3;Pooling=True;Max Pool Size=100;"; } }

        /// <summary>
        /// Takes the file path from the application settings.
        /// </summary>
        public DataServiceStubDB()
        {
            DBPath = Settings.Default.DBPath;
        }
        /// <summary>
        /// Uses the given path instead of the stored setting.
        /// </summary>
        public DataServiceStubDB(string dbFilePath)
        {
            DBPath = dbFilePath;
        }
        /// <summary>
        /// Deletes any existing file at DBPath, losing all of its notes, and then creates an empty
        /// file for SetDefaultData to fill.
        /// </summary>
        public void CreateDBFile()
        {
            if (File.Exists(DBPath))
                File.Delete(DBPath);
            SQLiteConnection.CreateFile(DBPath);
            SetDefaultData();
        }
        /// <summary>
        /// Turns on auto_vacuum=FULL first. SQLite only applies an auto_vacuum change to an
        /// existing file after a VACUUM, which is why one follows it. The tables are then created
        /// with the version-1 columns and stamped as version 1, so CheckDBData never migrates a
        /// file built here.
        /// </summary>
        public void SetDefaultData()
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                c.Open();
                var vacuum = new SQLiteCommand($"VACUUM;", c);
                vacuum.ExecuteNonQuery();
                vacuum = new SQLiteCommand($"PRAGMA auto_vacuum=FULL", c);
                vacuum.ExecuteNonQuery();
                vacuum = new SQLiteCommand($"VACUUM;", c);
                vacuum.ExecuteNonQuery();
            }
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                try
                {
                    // IF NOT EXISTS leaves existing tables and their rows untouched when this
                    // method runs on a populated file.
                    var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Notes (id INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, categoryID INTEGER, title TEXT, body TEXT, lastUpdate TEXT,creationDate TEXT, data BLOB );", c);
                    c.Open();
                    command.ExecuteNonQuery();

                    command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Categories (id INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, lastUpdate TEXT,creationDate TEXT);", c);
                    command.ExecuteNonQuery();

                    // Categories are seeded only into an empty table. On a fresh AUTOINCREMENT
                    // table "All Categories" receives id 1 and "Uncategorized" receives id 2.
                    // DeleteCategory moves orphaned notes to category id 2.
                    if (GetCategories().Count == 0)
                    {
                        var firstCategory = new Category() { Title = "All Categories" };
                        var secondCategory = new Category() { Title = "Uncategorized" };
                        AddCategory(firstCategory);
                        AddCategory(secondCategory);
                    }
                }
                finally
                {
                    c?.Dispose();
                }
                // Runs only when table creation and seeding did not throw.
                SetDBVersion(1);
            }
        }
        /// <summary>
        /// Rebuilds the file so that space freed by deleted rows is returned.
        /// </summary>
        public void VacuumDB()
        {
            using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
            {
                var command = new SQLiteCommand("VACUUM;", c);
                c.Open();
                command.ExecuteNonQuery();
            }

        }
        /// <summary>
        /// Inserts one note and lets SQLite assign its id. A date equal to DateTime.MinValue counts
        /// as unset and is stored as the current time. Returns the same note object with Id and
        /// both dates filled in, or null if anything throws, including a null NCategory.
        /// </summary>
        public Note AddNote(Note note)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.CommandText = @"INSERT INTO Notes(type, categoryID, title, body, lastUpdate, creationDate, data) 
                                            VALUES(@type, @categoryID, @title, @body, @lastUpdate, @creationDate, @data)";
                        command.Parameters.Add("@type", System.Data.DbType.Int32).Value = (int)note.NType;
                        command.Parameters.Add("@categoryID", System.Data.DbType.Int64).Value = note.NCategory.Id;
                        command.Parameters.Add("@title", System.Data.DbType.AnsiString).Value = note.Title;
                        command.Parameters.Add("@body", System.Data.DbType.AnsiString).Value = note.Body;
                        // The date is formatted to whole seconds, so any fractional part of the
                        // time is not stored.
                        command.Parameters.Add("@lastUpdate", System.Data.DbType.AnsiString).Value = note.LastUpdateDate == DateTime.MinValue ? DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") : note.LastUpdateDate.ToString(@"yyyy-MM-dd HH:mm:ss");
                        command.Parameters.Add("@creationDate", System.Data.DbType.AnsiString).Value = note.CreationDate == DateTime.MinValue ? DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") : note.CreationDate.ToString(@"yyyy-MM-dd HH:mm:ss");
                        command.Parameters.Add("@data", System.Data.DbType.Binary).Value = note.Data;
                        c.Open();
                        command.ExecuteNonQuery();
                        {
                            var command2 = new SQLiteCommand(c);
                            // last_insert_rowid is tracked per connection, so it has to run on c,
                            // the connection that did the insert.
                            command2.CommandText = "SELECT last_insert_rowid()";
                            note.Id = (long)command2.ExecuteScalar();
                            // Parsing back the exact strings that were stored makes the object's
                            // dates match what GetNotes later reads, down to the dropped fractions
                            // of a second.
                            note.LastUpdateDate = DateTime.Parse((string)command.Parameters["@lastUpdate"].Value);
                            note.CreationDate = DateTime.Parse((string)command.Parameters["@creationDate"].Value);
                        }
                    }
                }
                return note;
            }
            catch (Exception ex) { return null; }
        }
        /// <summary>
        /// Inserts all notes in one multi-statement command inside a transaction, assigning ids
        /// itself rather than letting SQLite choose. Example: with MAX(id) = 7 and three notes, the
        /// ids are 8, 9 and 10. Returns true after the commit, or false if anything throws.
        /// </summary>
        public bool AddNote(List<Note> notes)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    c.Open();
                    var maxIdCommand = new SQLiteCommand(c) { CommandText = "SELECT MAX(id) FROM Notes" };
                    var valueFromDb = maxIdCommand.ExecuteScalar();
                    // MAX(id) over an empty table yields DBNull, which is not a long, so maxID
                    // becomes 1 and the first note receives id 2.
                    long maxID = valueFromDb != null && valueFromDb is long ? (long)valueFromDb : 1;
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.Transaction = c.BeginTransaction();
                        for (int i = 0; i < notes.Count; i++)
                        {
                            Note note = notes[i];
                            note.Id = maxID + 1 + i;
                            // Each note appends its own INSERT, and the numeric suffix keeps the
                            // parameter names distinct. For example, the third note uses @id2,
                            // @title2 and so on.
                            command.CommandText += $"INSERT INTO Notes(id, type, categoryID, title, body, lastUpdate, creationDate, data) VALUES(@id{i},@type{i}, @categoryID{i}, @title{i}, @body{i}, @lastUpdate{i}, @creationDate{i}, @data{i});";
                            command.Parameters.Add("@id" + i, System.Data.DbType.Int64).Value = maxID + 1 + i;
                            command.Parameters.Add("@type" + i, System.Data.DbType.Int32).Value = (int)note.NType;
                            command.Parameters.Add("@categoryID" + i, System.Data.DbType.AnsiString).Value = note.NCategory.Id;
                            command.Parameters.Add("@title" + i, System.Data.DbType.AnsiString).Value = note.Title;
                            command.Parameters.Add("@body" + i, System.Data.DbType.AnsiString).Value = note.Body;
                            command.Parameters.Add("@lastUpdate" + i, System.Data.DbType.AnsiString).Value = note.LastUpdateDate == DateTime.MinValue ? DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") : note.LastUpdateDate.ToString(@"yyyy-MM-dd HH:mm:ss");
                            command.Parameters.Add("@creationDate" + i, System.Data.DbType.AnsiString).Value = note.CreationDate == DateTime.MinValue ? DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") : note.CreationDate.ToString(@"yyyy-MM-dd HH:mm:ss");
                            command.Parameters.Add("@data" + i, System.Data.DbType.Binary).Value = note.Data;
                        }
                        // One ExecuteNonQuery runs every appended INSERT in order within the
                        // transaction.
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                        // Only dates that were unset are replaced in memory. Dates the caller
                        // supplied are kept as they were.
                        foreach (var note in notes)
                        {
                            note.LastUpdateDate = note.LastUpdateDate == DateTime.MinValue ? DateTime.Now : note.LastUpdateDate;
                            note.CreationDate = note.CreationDate == DateTime.MinValue ? DateTime.Now : note.CreationDate;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { return false; }
        }
        /// <summary>
        /// Rewrites type, category, title, body and lastUpdate for the row with this id.
        /// creationDate and data are not touched. The row count is not checked, so an id with no
        /// matching row still returns true.
        /// </summary>
        public bool UpdateNote(Note note)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.CommandText = "UPDATE Notes SET type=@type, categoryID=@categoryID, title=@title, body=@body, lastUpdate=@lastUpdate WHERE id=@id";
                        command.Parameters.Add("@type", System.Data.DbType.Int32).Value = (int)note.NType;
                        command.Parameters.Add("@categoryID", System.Data.DbType.AnsiString).Value = note.NCategory.Id;
                        command.Parameters.Add("@id", System.Data.DbType.Int64).Value = note.Id;
                        command.Parameters.Add("@title", System.Data.DbType.AnsiString).Value = note.Title;
                        command.Parameters.Add("@body", System.Data.DbType.AnsiString).Value = note.Body;
                        command.Parameters.Add("@lastUpdate", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                        c.Open();
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) { return false; }
            // The in-memory LastUpdateDate is taken from a second call to DateTime.Now and is set
            // only when the update did not throw.
            note.LastUpdateDate = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Removes the row matching note.Id. The result is true whenever no exception occurs, even
        /// if no row matched.
        /// </summary>
        public bool DeleteNote(Note note)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.CommandText = "DELETE FROM Notes WHERE id=@id";
                        command.Parameters.Add("@id", System.Data.DbType.Int64).Value = note.Id;
                        c.Open();
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) { return false; }
            return true;
        }
        public bool DeleteNotes(IEnumerable<Note> notes)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    c.Open();
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.Transaction = c.BeginTransaction();
                        for (int i = 0; i < notes.Count(); i++)
                        {
                            command.CommandText += "DELETE FROM Notes WHERE id=@id" + i + "; ";
                            command.Parameters.Add("@id" + i, System.Data.DbType.Int64).Value = notes.ElementAt(i).Id;
                        }
                        command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex) { return false; }
        }

        /// <summary>
        /// Stores the title with the current time as both dates, then copies the new id and fresh
        /// DateTime.Now values onto the category object. Returns false if anything throws.
        /// </summary>
        public bool AddCategory(Category cat)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.CommandText = @"INSERT INTO Categories( title, lastUpdate, creationDate) 
                                            VALUES(@title, @lastUpdate, @creationDate)";
                        command.Parameters.Add("@title", System.Data.DbType.AnsiString).Value = cat.Title;
                        command.Parameters.Add("@lastUpdate", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                        command.Parameters.Add("@creationDate", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                        c.Open();
                        command.ExecuteNonQuery();
                        var command2 = new SQLiteCommand(c);
                        // This query returns the connection's last inserted rowid once for each
                        // Categories row. ExecuteScalar takes the first of them, which is the id
                        // of the row just inserted.
                        command2.CommandText = "SELECT last_insert_rowid() FROM Categories";
                        cat.Id = (long)command2.ExecuteScalar();
                        cat.CreationDate = DateTime.Now;
                        cat.LastUpdateDate = DateTime.Now;
                    }
                }
            }
            catch (Exception ex) { return false; }
            return true;
        }
        /// <summary>
        /// Changes only the title and lastUpdate of the row with cat.Id. The object's
        /// LastUpdateDate is set only once the statement has run.
        /// </summary>
        public bool UpdateCategory(Category cat)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        command.CommandText = "UPDATE Categories SET title=@title, lastUpdate=@lastUpdate  WHERE id=@id";
                        command.Parameters.Add("@id", System.Data.DbType.Int64).Value = cat.Id;
                        command.Parameters.Add("@title", System.Data.DbType.AnsiString).Value = cat.Title;
                        command.Parameters.Add("@lastUpdate", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                        c.Open();
                        command.ExecuteNonQuery();
                        cat.LastUpdateDate = DateTime.Now;
                    }
                }
            }
            catch (Exception ex) { return false; }
            return true;
        }
        /// <summary>
        /// Deletes the category and then either deletes its notes or moves them to category id 2,
        /// the "Uncategorized" row seeded second by SetDefaultData. Moved notes also get a new
        /// lastUpdate. All of this runs in one transaction.
        /// </summary>
        public bool DeleteCategory(Category cat, bool remooveNotes)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(c))
                    {
                        c.Open();
                        command.Transaction = c.BeginTransaction();
                        try
                        {
                            command.CommandText = "DELETE FROM Categories WHERE id=@id";
                            command.Parameters.Add("@id", System.Data.DbType.Int64).Value = cat.Id;
                            command.ExecuteNonQuery();
                            if (remooveNotes)
                            {
                                command.CommandText = "DELETE FROM Notes WHERE categoryID=@categoryID";
                                // The command still carries @id from the first statement.
                                // @categoryID is added with the same id for the statement below.
                                command.Parameters.Add("@categoryID", System.Data.DbType.Int64).Value = cat.Id;
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                command.CommandText = "UPDATE Notes SET categoryID=2, lastUpdate=@lastUpdate WHERE categoryID=@categoryID";
                                command.Parameters.Add("@categoryID", System.Data.DbType.Int64).Value = cat.Id;
                                command.Parameters.Add("@lastUpdate", System.Data.DbType.AnsiString).Value = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                                command.ExecuteNonQuery();
                            }
                            command.Transaction.Commit();
                        }
                        catch (Exception ex)
                        { command.Transaction.Rollback(); throw; }
                    }
                }
            }
            catch (Exception ex) { return false; }
            return true;
        }

        /// <summary>
        /// Loads the BLOB separately, because the GetNotes readers never fill Note.Data. The "as
        /// byte[]" cast yields null both when the column is NULL and when no row has this id.
        /// </summary>
        public byte[] GetData(Note note)
        {
            try
            {
                byte[] result;
                using (var c = new SQLiteConnection(ConnectionString))
                {
                    using (var command = new SQLiteCommand("SELECT data FROM Notes WHERE id=@noteID;", c))
                    {
                        c.Open();
                        command.Parameters.Add("@noteID", System.Data.DbType.Int64).Value = note.Id;
                        result = command.ExecuteScalar() as byte[];
                    }
                }
                return result;
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Returns the notes in one category, each one pointing at the Category object passed in
        /// rather than at a new copy. A NULL title becomes "" and a NULL body stays null. A NULL
        /// date column fails the string cast and makes the whole call return null.
        /// </summary>
        public List<Note> GetNotes(Category cat)
        {
            var notes = new List<Note>();
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM Notes WHERE categoryID=@categoryID;", c))
                    {
                        c.Open();
                        command.Parameters.Add("@categoryID", System.Data.DbType.Int64).Value = cat.Id;
                        var reader = command.ExecuteReader();
                        foreach (System.Data.Common.DbDataRecord r in reader)
                        {
                            var note = new Note();
                            note.Id = (long)r["id"];
                            // The INTEGER column is read as a long and narrowed to byte before
                            // being cast to NoteTypes. For example, a stored 3 becomes
                            // (NoteTypes)3.
                            note.NType = (NoteTypes)(byte)(long)r["type"];
                            note.NCategory = cat;
                            note.Title = r["title"].GetType() != typeof(DBNull) ? (string)r["title"] : "";
                            note.Body = r["body"].GetType() != typeof(DBNull) ? (string)r["body"] : null;
                            var lastUpdateString = (string)r["lastUpdate"];
                            note.LastUpdateDate = DateTime.Parse(lastUpdateString);
                            var creationDateString = (string)r["creationDate"];
                            note.CreationDate = DateTime.Parse(creationDateString);
                            notes.Add(note);
                        }
                    }
                }
                return notes;
            }
            catch (Exception ex) { return null; }
        }
        /// <summary>
        /// Loads every note and links each one to the matching object in the list from
        /// GetCategories. A categoryID with no matching category makes First() throw, and the whole
        /// call then returns null. A null category list also ends in null, because Where throws
        /// inside the try.
        /// </summary>
        public List<Note> GetNotes()
        {
            var notes = new List<Note>();
            List<Category> categories = GetCategories();
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM Notes", c))
                    {
                        c.Open();
                        var reader = command.ExecuteReader();
                        foreach (System.Data.Common.DbDataRecord r in reader)
                        {
                            var note = new Note();
                            note.Id = (long)r["id"];
                            note.NType = (NoteTypes)(byte)(long)r["type"];
                            var catId = (long)r["categoryID"];
                            var cat = categories.Where(k => k.Id == catId).First();
                            note.NCategory = cat;
                            note.Title = r["title"].GetType() != typeof(DBNull) ? (string)r["title"] : "";
                            note.Body = r["body"].GetType() != typeof(DBNull) ? (string)r["body"] : null;
                            var lastUpdateString = (string)r["lastUpdate"];
                            note.LastUpdateDate = DateTime.Parse(lastUpdateString);
                            var creationDateString = (string)r["creationDate"];
                            note.CreationDate = DateTime.Parse(creationDateString);
                            notes.Add(note);
                        }
                    }
                }
                return notes;
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Builds every category from its row. The title goes through ToString, so a NULL title
        /// becomes an empty string, while a NULL date column fails the string cast and returns
        /// null. SetDefaultData reads Count on this result to decide whether to seed.
        /// </summary>
        public List<Category> GetCategories()
        {
            var cats = new List<Category>();
            try
            {
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM Categories;", c))
                    {
                        c.Open();
                        var reader = command.ExecuteReader();
                        foreach (System.Data.Common.DbDataRecord r in reader)
                        {
                            var cat = new Category((long)r["id"], r["title"].ToString());
                            var lastUpdateString = (string)r["lastUpdate"];
                            cat.LastUpdateDate = DateTime.Parse(lastUpdateString);
                            var creationDateString = (string)r["creationDate"];
                            cat.CreationDate = DateTime.Parse(creationDateString);
                            cats.Add(cat);
                        }
                    }
                }
                return cats;
            }
            catch (Exception ex) { return null; }
        }
    }
}
