using System.Threading;

namespace ElNotes.Storage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using ElNotes;

    using Application = System.Windows.Application;

    /// <summary>
    /// Data Service class. Contains Data methods.
    /// </summary>
    internal class NoteDataService : IDataService
    {
        /// <summary>
        /// DB path on file system.
        /// </summary>
        private string dbPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteDataService"/> class.
        /// </summary>
        /// <param name="dBPath">DB path 'C:\Notes'</param>
        public NoteDataService(string dBPath)
        {
            this.DBPath = dBPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteDataService"/> class.
        /// Use DBPath from settings.
        /// </summary>
        public NoteDataService()
        {
            this.DBPath = ElNotes.Properties.Settings.Default.DBPath;
        }

        /// <summary>
        /// Gets or sets DB path.
        /// </summary>
        public string DBPath
        {
            get { return dbPath; }

            set { dbPath = value; }
        }

        /// <summary>
        /// Create DB folder on disk. And add default categories.
        /// </summary>
        public void CreateDBFile()
        {
            // An existing categories file with at least two readable categories counts as a live
            // store. The method then refuses to overwrite it and only shows a message. A file that
            // is missing or unreadable is replaced by the defaults.
            if (File.Exists(Path.Combine(this.DBPath, "categories.txt")))
            {
                if (this.CheckDBData())
                {
                    System.Windows.MessageBox.Show("ERROR: Directory alredy have data");
                    return;
                }
            }

            // CreateDirectory does nothing if the folder already exists, so this runs safely
            // whether or not the folder was made earlier.
            Directory.CreateDirectory(this.DBPath);

            this.SetDefaultData();
        }

        /// <summary>
        /// Set default categories. "All Categories", "Uncategorized".
        /// </summary>
        public void SetDefaultData()
        {
            // Ids 1 and 2 are fixed. Id 2 ("Uncategorized") is written as an empty category line
            // in note files and is the fallback category when loading notes. AddCategory continues
            // numbering from the highest id here, so the first user category gets 3.
            XElement x = new XElement("categories");

            XElement x1 = new XElement("category");

            x1.SetAttributeValue("id", "1");

            x1.SetAttributeValue("title", "All Categories");
            // Dates are written in the current culture's format and read back with DateTime.Parse.
            // Files written under one culture may therefore fail to parse, or parse differently,
            // under another.
            x1.SetAttributeValue(
                "creationDate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));
            x1.SetAttributeValue("lastUpdate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));

            x.Add(x1);

            XElement x2 = new XElement("category");

            x2.SetAttributeValue("id", "2");
            x2.SetAttributeValue("title", "Uncategorized");
            x2.SetAttributeValue("creationDate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));
            x2.SetAttributeValue("lastUpdate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));

            x.Add(x2);

            XDocument d = new XDocument(new object[] { x });
            try
            {
                d.Save(Path.Combine(this.DBPath, "categories.txt"));
            }
            catch (Exception)
            {
                // Any save failure is reported as access denied. The caller gets no return value
                // to detect it.
                System.Windows.MessageBox.Show("ERROR: Access Denied!");
            }
        }

        /// <summary>
        /// Add new notes.
        /// Created text file (%noteid%.txt).
        /// Content:
        /// 'Category: %category%'
        /// 'Title: %note title%'
        /// 'Last modified: %last update date%'
        /// 'Creation date: %note creation date%'
        /// 'Type: %type%'
        /// 'Data: %note text OR filename.mp3%'.
        /// </summary>
        /// <param name="note">Note object bind to file.</param>
        /// <returns>Saved note with its new id - on success. Null - on failure.</returns>
        public Note AddNote(Note note)
        {
            try
            {
                Note noteObj = note;
                // The new id is one past the largest numeric file name. Files such as
                // "categories.txt" fail the number parse and are ignored.
                noteObj.Id = this.GetMaxNoteId() + 1;
                // DateTime.MinValue means the date was never set. Preset dates, for example from
                // an import, are kept.
                if (noteObj.LastUpdateDate == DateTime.MinValue)
                {
                    noteObj.LastUpdateDate = DateTime.Now;
                }

                if (noteObj.CreationDate == DateTime.MinValue)
                {
                    noteObj.CreationDate = DateTime.Now;
                }

                // Notes in category 2 store an empty category line. GetNotes maps an empty line
                // back to "Uncategorized", so renaming that category never touches note files.
                string noteFile = "Category: " + (noteObj.NCategory.Id == 2 ? string.Empty : noteObj.NCategory.Title) + Environment.NewLine
                                  + "Title: " + noteObj.Title + Environment.NewLine + "Last modified: " + noteObj.LastUpdateUIString
                                  + Environment.NewLine + "Creation date: "
                                  + noteObj.CreationDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat) + Environment.NewLine;

                if (noteObj.NType == NoteTypes.Text)
                {
                    // Text bodies are written last and unescaped. Everything after "Data: " is the
                    // body, so a body may contain newlines.
                    noteFile += "Type: text" + Environment.NewLine + "Data: " + noteObj.Body;
                }
                else if (noteObj.Data != null)
                {
                    // Audio bytes go to "<id>.mp3" beside the note. Body then holds only that file
                    // name, and Data is cleared so the bytes are not kept in memory.
                    noteFile += "Type: audio" + Environment.NewLine + "Data: " + noteObj.Id + ".mp3";

                    string filename = Path.Combine(this.DBPath, noteObj.Id + ".mp3");

                    File.WriteAllBytes(filename, noteObj.Data);

                    noteObj.Body = noteObj.Id + ".mp3";

                    noteObj.Data = null;
                }
                else
                {
                    // An audio note with no bytes still gets a note file, with a placeholder in
                    // place of a file name.
                    noteFile += "Type: audio" + Environment.NewLine + "Data: " + "Missed data";
                }

                string file = Path.Combine(this.DBPath, noteObj.Id + ".txt");
                File.WriteAllText(file, noteFile);

                return noteObj;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private long GetMaxNoteId()
        {
            long temp;
            try
            {
                // Max throws on an empty sequence. The catch turns that into 0, so an empty folder
                // gives the first note id 1. Any other enumeration error also yields 0.
                return
                    Directory.EnumerateFiles(this.DBPath, "*.txt")
                             .Where(filename => long.TryParse(Path.GetFileNameWithoutExtension(filename), out temp))
                             .Select(filename => long.Parse(Path.GetFileNameWithoutExtension(filename)))
                             .Max();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Add notes from collection.
        /// </summary>
        /// <param name="notes">Collection of notes.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool AddNote(List<Note> notes)
        {
            bool r = true;
            // The highest id is read only once and then incremented in memory. With files 1..5,
            // the batch gets 6, 7, 8 and so on. A note that fails still uses up its id, and the
            // later notes keep their numbers.
            long nextId = this.GetMaxNoteId();

            foreach (var noteObj in notes)
            {
                try
                {
                    noteObj.Id = ++nextId;
                    if (noteObj.LastUpdateDate == DateTime.MinValue)
                    {
                        noteObj.LastUpdateDate = DateTime.Now;
                    }

                    if (noteObj.CreationDate == DateTime.MinValue)
                    {
                        noteObj.CreationDate = DateTime.Now;
                    }

                    string noteFile = "Category: " + (noteObj.NCategory.Id == 2 ? string.Empty : noteObj.NCategory.Title) + Environment.NewLine
                                      + "Title: " + noteObj.Title + Environment.NewLine + "Last modified: " + noteObj.LastUpdateUIString
                                      + Environment.NewLine + "Creation date: " + noteObj.CreationDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat) + Environment.NewLine;

                    if (noteObj.NType == NoteTypes.Text)
                    {
                        noteFile += "Type: text" + Environment.NewLine + "Data: " + noteObj.Body;
                    }
                    else if (noteObj.Data != null)
                    {
                        noteFile += "Type: audio" + Environment.NewLine + "Data: " + noteObj.Id + ".mp3";

                        string filename = Path.Combine(this.DBPath, noteObj.Id + ".mp3");

                        File.WriteAllBytes(filename, noteObj.Data);

                        noteObj.Body = noteObj.Id + ".mp3";

                        noteObj.Data = null;
                    }
                    else
                    {
                        noteFile += "Type: audio" + Environment.NewLine + "Data: " + "Missed data";
                    }

                    string file = Path.Combine(this.DBPath, noteObj.Id + ".txt");
                    File.WriteAllText(file, noteFile);
                }
                catch (Exception)
                {
                    // One failing note does not stop the batch. The result only says whether every
                    // note was saved.
                    r = false;
                }
            }

            return r;
        }

        /// <summary>
        /// Update note by object.
        /// </summary>
        /// <param name="note">New note object. Attribute: Id - is required.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool UpdateNote(ElNotes.Note note)
        {
            try
            {
                // Every update refreshes the last-modified date, even when nothing else changed.
                note.LastUpdateDate = DateTime.Now;

                string noteFile = "Category: " + (note.NCategory.Id == 2 ? string.Empty : note.NCategory.Title) + Environment.NewLine
                                  + "Title: " + note.Title + Environment.NewLine + "Last modified: " + note.LastUpdateUIString + Environment.NewLine
                                  + "Creation date: " + note.CreationDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat) + Environment.NewLine;

                if (note.NType == NoteTypes.Text)
                {
                    noteFile += "Type: text" + Environment.NewLine + "Data: " + note.Body;
                }
                else
                {
                    // For audio notes, Body holds the mp3 file name. The audio bytes are not
                    // rewritten here.
                    noteFile += "Type: audio" + Environment.NewLine + "Data: " + (string.IsNullOrEmpty(note.Body) ? "Missed data" : note.Body);
                }

                // The whole file is rewritten under the existing id. If no file has that id yet,
                // one is created.
                File.WriteAllText(Path.Combine(this.DBPath, note.Id + ".txt"), noteFile);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Delete note from disk.
        /// </summary>
        /// <param name="note">Note object.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool DeleteNote(ElNotes.Note note)
        {
            try
            {
                string file = Path.Combine(this.DBPath, note.Id + ".txt");

                if (File.Exists(file))
                {
                    File.Delete(file);

                    // The mp3 is removed only when the note file existed. Body is used as a file
                    // name relative to the store folder.
                    if (note.NType == NoteTypes.Audio && File.Exists(Path.Combine(this.DBPath, note.Body)))
                    {
                        File.Delete(Path.Combine(this.DBPath, note.Body));
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Remove Notes
        /// </summary>
        /// <param name="notes">Notes collection.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool DeleteNotes(IEnumerable<Note> notes)
        {
            bool r = true;
            foreach (var note in notes)
            {
                // Each note is attempted even after a failure. False means at least one note could
                // not be deleted.
                if (!this.DeleteNote(note))
                {
                    r = false;
                }
            }

            return r;
        }

        /// <summary>
        /// Add category.
        /// Message box on error.
        /// </summary>
        /// <param name="category">Category object.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool AddCategory(Category category)
        {
            XDocument doc = XDocument.Load(Path.Combine(this.DBPath, "categories.txt"));

            // This throws if the categories file is missing or holds no categories. Those
            // exceptions are raised here and not turned into a false result.
            long nextId =
                (from elem in doc.Element("categories").Elements("category")
                 select long.Parse(elem.Attribute("id").Value)).Max();

            // The new id is one past the current highest. Ids of deleted categories are never
            // reused unless they were the highest.
            category.Id = nextId + 1;
            if (category.LastUpdateDate == DateTime.MinValue)
            {
                category.LastUpdateDate = DateTime.Now;
            }

            if (category.CreationDate == DateTime.MinValue)
            {
                category.CreationDate = DateTime.Now;
            }

            XElement categoryElement = new XElement("category");

            categoryElement.SetAttributeValue("id", category.Id);
            categoryElement.SetAttributeValue("title", category.Title);
            categoryElement.SetAttributeValue("creationDate", category.CreationDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));
            categoryElement.SetAttributeValue("lastUpdate", category.LastUpdateDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));

            doc.Element("categories").Add(categoryElement);

            try
            {
                doc.Save(Path.Combine(this.DBPath, "categories.txt"));
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("ERROR: Access Denied!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates category title.
        /// </summary>
        /// <param name="category">Category object.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool UpdateCategory(Category category)
        {
            try
            {
                // change category name on notes files
                List<Category> categories = this.GetCategories();
                // Note files store the category title, not its id, so every note must be rewritten
                // before or along with the XML. First() throws if the id is unknown, and the
                // method then returns false.
                foreach (Note note in this.GetNotes(categories.Where(cat => cat.Id == category.Id).First()))
                {
                    // UpdateNote writes an empty category line for id 2, so this title change
                    // affects only the files of other categories.
                    note.NCategory.Title = category.Title;
                    this.UpdateNote(note);
                }

                // change category name in db
                category.LastUpdateDate = DateTime.Now;
                XDocument doc = XDocument.Load(Path.Combine(this.DBPath, "categories.txt"));
                // Getting element for gived id value
                XElement categoryElement =
                    (from elem in doc.Element("categories").Elements("category")
                     where elem.Attribute("id").Value == category.Id.ToString()
                     select elem).First();

                // The XML record is changed only after all note files are rewritten. A failure
                // part way through leaves some notes with the new title while the XML keeps the
                // old one.
                categoryElement.Attribute("title").Value = category.Title;
                categoryElement.Attribute("lastUpdate").Value = category.LastUpdateDate.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat);

                doc.Save(Path.Combine(this.DBPath, "categories.txt"));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Remove category.
        /// </summary>
        /// <param name="category">Category object.</param>
        /// <param name="deleteNotes">When 'true' also delete all category notes. When 'false', move notes to 'Uncategorized'.</param>
        /// <returns>True - on success. False - on failure.</returns>
        public bool DeleteCategory(Category category, bool deleteNotes)
        {
            try
            {
                // remove category from db
                XDocument doc = XDocument.Load(Path.Combine(this.DBPath, "categories.txt"));

                (from elem in doc.Element("categories").Elements("category")
                 where elem.Attribute("id").Value == category.Id.ToString()
                 select elem).Remove();

                // The category is removed from the XML first. GetNotes below still finds its notes
                // because it matches the title text stored in each file, not the XML list.
                doc.Save(Path.Combine(this.DBPath, "categories.txt"));

                if (deleteNotes)
                {
                    // Delete all notes in category
                    foreach (ElNotes.Note note in this.GetNotes(category))
                    {
                        this.DeleteNote(note);
                    }
                }
                else
                {
                    // move notes to Uncagorized
                    foreach (var note in this.GetNotes(category))
                    {
                        // Setting id 2 makes UpdateNote write an empty category line, which
                        // GetNotes reads back as "Uncategorized".
                        note.NCategory.Id = 2;
                        this.UpdateNote(note);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrive data of type Audio note.
        /// </summary>
        /// <param name="note">Note object.</param>
        /// <returns>Byte array.</returns>
        public byte[] GetData(Note note)
        {
            if (note.NType == NoteTypes.Audio)
            {
                try
                {
                    // For audio notes, Body is the mp3 file name saved next to the note file.
                    string file = Path.Combine(this.DBPath, note.Body);

                    if (File.Exists(file))
                    {
                        return File.ReadAllBytes(file);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Text notes, a missing mp3 file or a read error all give null.
            return null;
        }

        /// <summary>
        /// Loads Notes from disk.
        /// </summary>
        /// <returns>List of notes.</returns>
        public List<Note> GetNotes()
        {
            return this.GetNotes(null);
        }

        /// <summary>
        /// Get Notes by Category Object.
        /// </summary>
        /// <param name="category">Category object.</param>
        /// <returns>List of notes.</returns>
        public List<Note> GetNotes(Category category)
        {
            List<Note> lst = new List<Note>();

            // Getting Categories to compare category titles and get Catefory object for notes
            List<Category> categories = this.GetCategories();
            foreach (string filename in Directory.EnumerateFiles(this.DBPath, "*.txt"))
            {
                try
                {
                    string content = File.ReadAllText(filename);

                    // A file counts as a note only if it has all header keys. Either the old
                    // single "Date: " key or the newer date keys is accepted. Other .txt files,
                    // including the categories list, fail this test or the parsing below and are
                    // skipped.
                    if (content.IndexOf("Category: ") != -1 && content.IndexOf("Title: ") != -1
                        && (content.IndexOf("Date: ") != -1 || content.IndexOf("Last modified: ") != -1
                            || content.IndexOf("Creation date: ") != -1) && content.IndexOf("Type: ") != -1)
                    {
                        if (content.IndexOf("Data: ") == -1)
                        {
                            // note content missed
                            continue;
                        }

                        // temprary for capability
                        if (content.IndexOf("Date: ") != -1 && content.IndexOf("Last modified: ") == -1)
                        {
                            // Old files have one "Date: " line between Title and Type and no
                            // "Last modified: " line; only that first "Date: " is renamed, so the
                            // note's text keeps its own. The match is case-sensitive, so it does
                            // not hit the lowercase "date: " in "Creation date: ". The old date
                            // becomes both the last-modified and the creation date, and the file is
                            // rewritten in the new format once.
                            string lastUpdate = content.Substring(content.IndexOf("Date: ") + 6, content.IndexOf("Type: ") - content.IndexOf("Date: ") - 6).Trim();
                            content = content.Remove(content.IndexOf("Date: "), 6).Insert(content.IndexOf("Date: "), "Last modified: ");
                            content = content.Insert(
                                content.IndexOf("Type: "), "Creation date: " + lastUpdate + Environment.NewLine);

                            File.WriteAllText(filename, content);
                        }

                        // temprary - end
                        string catName =
                            content.Substring(
                                content.IndexOf("Category: ") + 10, content.IndexOf("Title: ") - content.IndexOf("Category: ") - 10)
                                   .Trim();

                        // Filtering compares titles. A note with an empty category line belongs
                        // to "Uncategorized", id 2.
                        if (category != null && (catName == string.Empty ? category.Id != 2 : catName != category.Title))
                        {
                            continue;
                        }

                        Note note = new Note();
                        note.Id = long.Parse(Path.GetFileNameWithoutExtension(filename));
                        // An empty category line means "Uncategorized". A title with no matching
                        // category also falls back to category 2.
                        note.NCategory =
                            categories.Where(cat => cat.Title == (catName == string.Empty ? "Uncategorized" : catName))
                                      .DefaultIfEmpty(categories.Where(cat => cat.Id == 2).First())
                                      .First();

                        string luDateTimeString =
                            content.Substring(
                                content.IndexOf("Last modified: ") + 15,
                                content.IndexOf("Creation date: ") - content.IndexOf("Last modified: ") - 15).Trim();
                        note.LastUpdateDate = DateTime.Parse(luDateTimeString);

                        string ctDateTimeString =
                            content.Substring(
                                content.IndexOf("Creation date: ") + 15,
                                content.IndexOf("Type: ") - content.IndexOf("Creation date: ") - 15).Trim();
                        DateTime cd;
                        // An unreadable creation date falls back to the last-modified date. An
                        // unreadable last-modified date throws and the note is skipped.
                        note.CreationDate = DateTime.TryParse(ctDateTimeString, out cd) ? cd : note.LastUpdateDate;

                        note.Title = content.Substring(content.IndexOf("Title: ") + 7, content.IndexOf("Last modified: ") - content.IndexOf("Title: ") - 7).Trim();

                        note.NType = content.Substring(content.IndexOf("Type: ") + 6, content.IndexOf("Data: ") - content.IndexOf("Type: ") - 6).Trim()
                                     == "text" ? NoteTypes.Text : NoteTypes.Audio;
                        switch (note.NType)
                        {
                                case NoteTypes.Text:
                                // Text bodies are not trimmed, so leading and trailing whitespace
                                // in the note survives.
                                note.Body = content.Substring(content.IndexOf("Data: ") + 6);
                                break;

                                case NoteTypes.Audio:
                                // Audio bodies are trimmed because they are used as file names.
                                note.Body = content.Substring(content.IndexOf("Data: ") + 6).Trim();
                                break;
                        }

                        lst.Add(note);
                    }
                }
                catch (Exception)
                {
                }
            }

            return lst;
        }

        /// <summary>
        /// Loads Categories from disk.
        /// </summary>
        /// <returns>List of categories. 'Null' on error.</returns>
        public List<Category> GetCategories()
        {
            List<Category> lst = new List<Category>();

            try
            {
                // flag for correcting file on interapting time
                bool correctFile = false;
                string datafile = Path.Combine(this.DBPath, "categories.txt");
                XDocument doc = XDocument.Load(datafile);

                var elements =
                    from element in doc.Element("categories").Elements("category")
                    where element.Attribute("id") != null && element.Attribute("title") != null
                    select element;

                foreach (XElement elem in elements)
                {
                    // Files written in the older format have no dates. Both dates are set to now,
                    // and the file is saved once after the loop.
                    if (elem.Attribute("creationDate") == null && elem.Attribute("lastUpdate") == null)
                    {
                        // compatibility
                        elem.SetAttributeValue("creationDate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));
                        elem.SetAttributeValue("lastUpdate", DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat));
                        correctFile = true;
                    }

                    Category c = new Category();
                    long id = -1;

                    if (long.TryParse((string)elem.Attribute("id"), out id))
                    {
                        c.Id = id;
                        c.Title = elem.Attribute("title").Value;
                        c.LastUpdateDate = DateTime.Parse(elem.Attribute("lastUpdate").Value);
                        c.CreationDate = DateTime.Parse(elem.Attribute("creationDate").Value);
                        lst.Add(c);
                    }
                }

                // flag checker
                if (correctFile)
                {
                    doc.Save(datafile);
                }

                return lst;
            }
            catch (Exception)
            {
                // Null means an error, which is different from an empty list. Callers must check
                // for it.
                return null;
            }
        }

        /// <summary>
        /// Check DB path on setted DB path and categories.
        /// </summary>
        /// <returns>True - on success. False - on failure.</returns>
        public bool CheckDBData()
        {
            return this.CheckDBData(this.DBPath);
        }

        /// <summary>
        /// Check DB path on setted DB path and categories.
        /// </summary>
        /// <returns>True - on success. False - on failure.</returns>
        public bool CheckDBData(string path)
        {
            // The folder, the file and the categories are all checked at the given path.
            if (Directory.Exists(path) && File.Exists(Path.Combine(path, "categories.txt")))
            {
                List<Category> cats = new NoteDataService(path).GetCategories();
                // Fewer than two categories fails the check, since a valid store always has both
                // defaults.
                if (cats != null && cats.Count > 1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
