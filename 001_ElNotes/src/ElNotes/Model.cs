using System.Collections.Generic;
using System.Linq;

namespace ElNotes
{
    /// <summary>
    /// The categories and notes of one store, kept in step with it. It is built on a background thread,
    /// so it touches no UI object.
    /// </summary>
    public class Model
    {
        public IDataService DataService { get; private set; }
        public List<Category> Categories { get; private set; }
        public List<Note> Notes { get; private set; }

        public Model(IDataService ds)
        {
            DataService = ds;
            Categories = ds.GetCategories() ?? new List<Category>();
            Notes = ds.GetNotes() ?? new List<Note>();
            // Each store hands its notes their own category objects; they are pointed at the loaded ones.
            foreach (Note note in Notes)
            {
                note.NCategory = Categories.First(c => c.Id == note.NCategory.Id);
            }
        }

        public Note AddNote(Note note)
        {
            Note saved = DataService.AddNote(note);
            if (saved != null)
                Notes.Add(saved);
            return saved;
        }

        public bool UpdateNote(Note note)
        {
            return DataService.UpdateNote(note);
        }

        public bool DeleteNotes(IEnumerable<Note> notes)
        {
            List<Note> deleted = notes.ToList();
            if (!DataService.DeleteNotes(deleted))
                return false;
            // Note.Equals compares contents, so the deleted objects are matched by reference.
            Notes.RemoveAll(n => deleted.Any(d => ReferenceEquals(d, n)));
            return true;
        }

        public bool AddCategory(Category cat)
        {
            if (!DataService.AddCategory(cat))
                return false;
            Categories.Add(cat);
            return true;
        }

        public bool UpdateCategory(Category cat)
        {
            return DataService.UpdateCategory(cat);
        }

        /// <summary>
        /// Notes kept without their category go to category 2, "Uncategorized", as both stores do.
        /// </summary>
        public bool DeleteCategory(Category cat, bool deleteNotes)
        {
            if (!DataService.DeleteCategory(cat, deleteNotes))
                return false;
            Categories.Remove(cat);
            if (deleteNotes)
            {
                Notes.RemoveAll(n => n.NCategory.Id == cat.Id);
            }
            else
            {
                Category uncategorized = Categories.First(c => c.Id == 2);
                foreach (Note note in Notes.Where(n => n.NCategory.Id == cat.Id))
                    note.NCategory = uncategorized;
            }
            return true;
        }

        public byte[] GetData(Note note)
        {
            return DataService.GetData(note);
        }
    }
}
