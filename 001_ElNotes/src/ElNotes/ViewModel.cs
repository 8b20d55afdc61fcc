using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElNotes
{
    /// <summary>
    /// What the main window shows: the categories with their note counts and the notes of the selected
    /// category under the current filter and sort. The constructor runs on a background thread.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Model Model { get; private set; }

        /// <summary>
        /// Every category, id 1 ("All Categories") included.
        /// </summary>
        public ObservableCollection<Category> Categories { get; private set; }

        /// <summary>
        /// The categories a note can be moved to: all but id 1.
        /// </summary>
        public IEnumerable<Category> Categories_Filtered
        {
            get { return Categories.Where(c => c.Id != 1).ToList(); }
        }

        private Category selectedCategory;
        public Category SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                selectedCategory = value;
                RefreshNotes();
                NotifyPropertyChanged("SelectedCategory");
            }
        }

        public ObservableCollection<Note> Notes { get; private set; }

        private Note selectedNote;
        public Note SelectedNote
        {
            get { return selectedNote; }
            set
            {
                selectedNote = value;
                NotifyPropertyChanged("SelectedNote");
            }
        }

        public Note CurrentNote { get; set; }

        private NoteTypes? filter;
        /// <summary>
        /// The type of notes shown; null shows every note.
        /// </summary>
        public NoteTypes? Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                RefreshNotes();
            }
        }

        private bool sortByDate = true;
        /// <summary>
        /// True sorts by last modified, newest first; false by title, A to Z.
        /// </summary>
        public bool SortByDate
        {
            get { return sortByDate; }
            set
            {
                sortByDate = value;
                RefreshNotes();
            }
        }

        public ViewModel(Model model)
        {
            Model = model;
            Categories = new ObservableCollection<Category>(model.Categories);
            UpdateCounts();
            SelectedCategory = Categories.FirstOrDefault(c => c.Id == 1);
        }

        /// <summary>
        /// Returns the saved note, or null when the store refused it.
        /// </summary>
        public Note AddNote(Note note)
        {
            Note saved = Model.AddNote(note);
            if (saved != null)
                UpdateCounts();
            return saved;
        }

        public void UpdateNotes(IEnumerable<Note> notes)
        {
            foreach (Note note in notes.ToList())
                Model.UpdateNote(note);
            UpdateCounts();
            RefreshNotes();
        }

        public void DeleteNotes(IEnumerable<Note> notes)
        {
            Model.DeleteNotes(notes);
            UpdateCounts();
            RefreshNotes();
        }

        public bool AddCategory(Category cat)
        {
            if (!Model.AddCategory(cat))
                return false;
            Categories.Add(cat);
            UpdateCounts();
            return true;
        }

        public bool UpdateCategory(Category cat)
        {
            bool result = Model.UpdateCategory(cat);
            // NotesCount raises the change of DisplayedString, which shows the new title.
            UpdateCounts();
            return result;
        }

        /// <summary>
        /// Deletes the selected category, with its notes or moving them to category 2, and selects
        /// category 2.
        /// </summary>
        public void DeleteConformed(bool deleteNotes)
        {
            Category cat = SelectedCategory;
            if (!Model.DeleteCategory(cat, deleteNotes))
                return;
            Categories.Remove(cat);
            UpdateCounts();
            SelectedCategory = Categories.First(c => c.Id == 2);
        }

        /// <summary>
        /// Copies the notes into another store.
        /// </summary>
        public void Export(IEnumerable<Note> notes, IDataService target)
        {
            CopyNotes(notes, Model.DataService, target, false);
        }

        /// <summary>
        /// Copies the notes of another store into this one, skipping those already here.
        /// </summary>
        public void Import(IDataService source)
        {
            CopyNotes(source.GetNotes(), source, Model.DataService, true);
        }

        /// <summary>
        /// Each note is copied as a new Note, so the source keeps its ids, into the target category of
        /// the same title, which is added when missing. Voice data is read from the source store.
        /// </summary>
        private static void CopyNotes(IEnumerable<Note> notes, IDataService source, IDataService target, bool skipExisting)
        {
            List<Category> categories = target.GetCategories();
            List<Note> existing = skipExisting ? target.GetNotes() : null;
            List<Note> copies = new List<Note>();
            foreach (Note note in notes)
            {
                if (skipExisting && existing.Contains(note))
                    continue;
                Category cat = categories.FirstOrDefault(c => c.Title == note.NCategory.Title);
                if (cat == null)
                {
                    cat = new Category { Title = note.NCategory.Title };
                    target.AddCategory(cat);
                    categories.Add(cat);
                }
                copies.Add(new Note
                {
                    NType = note.NType,
                    Title = note.Title,
                    Body = note.Body,
                    NCategory = cat,
                    LastUpdateDate = note.LastUpdateDate,
                    CreationDate = note.CreationDate,
                    Data = note.NType == NoteTypes.Audio ? source.GetData(note) : null
                });
            }
            target.AddNote(copies);
        }

        private void UpdateCounts()
        {
            foreach (Category cat in Categories)
                cat.NotesCount = cat.Id == 1 ? Model.Notes.Count : Model.Notes.Count(n => n.NCategory.Id == cat.Id);
        }

        private void RefreshNotes()
        {
            Note selected = SelectedNote;
            IEnumerable<Note> notes = Model.Notes;
            if (SelectedCategory == null)
                notes = Enumerable.Empty<Note>();
            else if (SelectedCategory.Id != 1)
                notes = notes.Where(n => n.NCategory.Id == SelectedCategory.Id);
            if (Filter != null)
                notes = notes.Where(n => n.NType == Filter);
            notes = SortByDate ? notes.OrderByDescending(n => n.LastUpdateDate) : notes.OrderBy(n => n.Title);
            Notes = new ObservableCollection<Note>(notes);
            NotifyPropertyChanged("Notes");
            // A new list clears the bound selection; the note stays selected while it is still listed.
            SelectedNote = Notes.FirstOrDefault(n => ReferenceEquals(n, selected));
        }
    }
}
