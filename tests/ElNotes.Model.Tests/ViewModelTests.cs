using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ElNotes.Storage;
using Xunit;

namespace ElNotes.Tests
{
    /// <summary>
    /// The main window's jobs, driven through ViewModel as the windows do, then read back by a new ViewModel
    /// over the reloaded store. Each Theory runs over the .eldb file store and the folder store.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        private static readonly byte[] Voice = { 0xFF, 0xFB, 0x90, 0x64, 0x00, 0x01 };

        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        // A new store, as MainWindow's export makes one.
        private IDataService NewStore(string kind, string name = "store")
        {
            string path = Path.Combine(folder, name);
            IDataService ds = kind == "eldb" ? new DataServiceStubDB(path + ".eldb") : (IDataService)new NoteDataService(Directory.CreateDirectory(path).FullName);
            ds.CreateDBFile();
            return ds;
        }

        private static ViewModel Reload(IDataService ds) => new ViewModel(new Model(ds));

        private static string[] Shown(ViewModel vm) => vm.Categories.Select(c => c.DisplayedString).ToArray();

        // What the window shows now, and once the store is loaded again.
        private static void AssertShows(string[] expected, ViewModel vm, IDataService ds)
        {
            Assert.Equal(expected, Shown(vm));
            Assert.Equal(expected, Shown(Reload(ds)));
        }

        // MainWindow.NewNote, then NoteViewModel.AddNote once the note window is filled in.
        private static Note NewNote(ViewModel vm, NoteTypes type, string title, string body = null, byte[] data = null)
        {
            vm.CurrentNote = new Note
            {
                Title = "",
                NType = type,
                NCategory = vm.SelectedCategory.Id == 1 ? vm.Categories.First(c => c.Id == 2) : vm.SelectedCategory
            };
            vm.CurrentNote.Title = title.Trim();
            vm.CurrentNote.Body = body;
            vm.CurrentNote.Data = data;
            Assert.NotNull(vm.AddNote(vm.CurrentNote));
            vm.SelectedCategory = vm.SelectedCategory.Id != 1 ? vm.CurrentNote.NCategory : vm.SelectedCategory;
            vm.SelectedNote = vm.CurrentNote;
            vm.SelectedNote.Data = null;
            return vm.CurrentNote;
        }

        [Theory, InlineData("eldb"), InlineData("folder")]
        public void NewNotesGoToTheSelectedCategoryOrUncategorizedAndVoiceDataIsKept(string kind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            var work = new Category { Title = "Work" };
            vm.AddCategory(work);

            NewNote(vm, NoteTypes.Text, " To do ", "milk");
            vm.SelectedCategory = work;
            NewNote(vm, NoteTypes.Audio, "Call", data: Voice);

            Assert.Equal("Call", vm.Notes.Single().Title);
            Assert.Equal("To do", ds.GetNotes(ds.GetCategories().Single(c => c.Id == 2)).Single().Title);
            AssertShows(new[] { "All Categories (2)", "Uncategorized (1)", "Work (1)" }, vm, ds);
            var reloaded = Reload(ds);
            Note text = reloaded.Model.Notes.Single(n => n.NType == NoteTypes.Text);
            Assert.Equal(("To do", "milk", "Uncategorized"), (text.Title, text.Body, text.NCategory.Title));
            Assert.Equal(Voice, reloaded.Model.GetData(reloaded.Model.Notes.Single(n => n.NType == NoteTypes.Audio)));
        }

        [Theory, InlineData("eldb"), InlineData("folder")]
        public void AnEditedTitleAndTextAreKept(string kind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            Note note = NewNote(vm, NoteTypes.Text, "Old", "old text");

            note.Title = "New";
            note.Body = "Date: new text";
            vm.UpdateNotes(new[] { note });

            Note saved = Reload(ds).Model.Notes.Single();
            Assert.Equal(("New", "Date: new text"), (saved.Title, saved.Body));
        }

        [Fact]
        public void AnOldFormatFolderNoteIsReadWithItsTextUnchanged()
        {
            var ds = NewStore("folder");
            File.WriteAllText(Path.Combine(folder, "store", "1.txt"), "Category: \nTitle: Old\nDate: 2020-01-02 10:00:00\nType: text\nData: Date: soon");

            Note note = Reload(ds).Model.Notes.Single();
            Assert.Equal(("Old", "Date: soon", new DateTime(2020, 1, 2, 10, 0, 0)), (note.Title, note.Body, note.CreationDate));
        }

        [Theory, InlineData("eldb"), InlineData("folder")]
        public void AMovedNoteIsCountedInItsNewCategory(string kind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            var work = new Category { Title = "Work" };
            vm.AddCategory(work);
            Note note = NewNote(vm, NoteTypes.Text, "Plan", "text");

            note.NCategory = work;
            vm.UpdateNotes(new[] { note });

            AssertShows(new[] { "All Categories (1)", "Uncategorized (0)", "Work (1)" }, vm, ds);
        }

        [Theory, InlineData("eldb"), InlineData("folder")]
        public void DeletedNotesAreGoneWithTheirVoiceData(string kind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            NewNote(vm, NoteTypes.Text, "Keep", "text");
            Note voice = NewNote(vm, NoteTypes.Audio, "Call", data: Voice);
            Note text = NewNote(vm, NoteTypes.Text, "Drop", "text");

            vm.DeleteNotes(new[] { voice, text });

            AssertShows(new[] { "All Categories (1)", "Uncategorized (1)" }, vm, ds);
            Assert.Equal("Keep", Reload(ds).Model.Notes.Single().Title);
            Assert.Null(vm.Model.GetData(voice));
        }

        [Fact]
        public void NotesAreShownByCategoryAndTypeSortedByDateOrTitle()
        {
            var ds = NewStore("eldb");
            var work = new Category { Title = "Work" };
            ds.AddCategory(work);
            Category uncategorized = ds.GetCategories()[1];
            foreach (var (title, type, year) in new[] { ("b", NoteTypes.Text, 2021), ("a", NoteTypes.Audio, 2020), ("c", NoteTypes.Text, 2019) })
                ds.AddNote(new Note { Title = title, NType = type, NCategory = uncategorized, LastUpdateDate = new DateTime(year, 1, 1) });
            ds.AddNote(new Note { Title = "d", NType = NoteTypes.Text, NCategory = work, LastUpdateDate = new DateTime(2018, 1, 1) });
            var vm = Reload(ds);
            string Titles() => string.Concat(vm.Notes.Select(n => n.Title));

            Assert.Equal("bacd", Titles());
            vm.SortByDate = false;
            Assert.Equal("abcd", Titles());
            vm.Filter = NoteTypes.Text;
            Assert.Equal("bcd", Titles());
            vm.Filter = NoteTypes.Audio;
            Assert.Equal("a", Titles());
            vm.Filter = null;
            vm.SelectedCategory = vm.Categories.Single(c => c.Title == "Work");
            Assert.Equal("d", Titles());
        }

        [Theory, InlineData("eldb"), InlineData("folder")]
        public void CategoriesAreAddedRenamedAndDeletedWithOrWithoutTheirNotes(string kind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            var work = new Category { Title = "Work" };
            var home = new Category { Title = "Home" };
            Assert.True(vm.AddCategory(work));
            Assert.True(vm.AddCategory(home));
            vm.SelectedCategory = work;
            NewNote(vm, NoteTypes.Text, "kept", "text");
            vm.SelectedCategory = home;
            NewNote(vm, NoteTypes.Text, "dropped", "text");

            Assert.PropertyChanged(work, nameof(Category.DisplayedString), () => work.Title = "Job");
            Assert.True(vm.UpdateCategory(work));
            AssertShows(new[] { "All Categories (2)", "Uncategorized (0)", "Job (1)", "Home (1)" }, vm, ds);

            vm.SelectedCategory = work;
            vm.DeleteConformed(false);
            vm.SelectedCategory = home;
            vm.DeleteConformed(true);

            AssertShows(new[] { "All Categories (1)", "Uncategorized (1)" }, vm, ds);
            Assert.Equal("kept", Reload(ds).Model.Notes.Single().Title);
        }

        [Theory, InlineData("eldb", "folder"), InlineData("folder", "eldb")]
        public void ExportedNotesKeepTheirVoiceDataAndImportSkipsTheNotesAlreadyThere(string kind, string targetKind)
        {
            var ds = NewStore(kind);
            var vm = Reload(ds);
            var trip = new Category { Title = "Trip" };
            vm.AddCategory(trip);
            Note voice = NewNote(vm, NoteTypes.Audio, "Call", data: Voice);
            NewNote(vm, NoteTypes.Text, "List", "milk");
            vm.SelectedCategory = trip;
            NewNote(vm, NoteTypes.Text, "Tickets", "two");

            IDataService target = NewStore(targetKind, "target");
            vm.Export(vm.Model.Notes.ToList(), target);
            vm.Export(new[] { voice }, target);

            var exported = Reload(target);
            Assert.Equal(new[] { "All Categories (4)", "Uncategorized (3)", "Trip (1)" }, Shown(exported));
            Assert.All(exported.Model.Notes.Where(n => n.NType == NoteTypes.Audio), n => Assert.Equal(Voice, exported.Model.GetData(n)));

            vm.DeleteConformed(true);
            vm.Import(target);

            Assert.Equal(new[] { "All Categories (3)", "Uncategorized (2)", "Trip (1)" }, Shown(Reload(ds)));
        }
    }
}
