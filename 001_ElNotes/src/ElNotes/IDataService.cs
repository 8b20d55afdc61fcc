using System.Collections.Generic;

namespace ElNotes
{
    /// <summary>
    /// A store of notes and categories: an SQLite file (DataServiceStubDB) or a folder of text files
    /// (NoteDataService).
    /// </summary>
    public interface IDataService
    {
        string DBPath { get; set; }
        bool CheckDBData();
        bool CheckDBData(string path);
        void CreateDBFile();
        void SetDefaultData();
        Note AddNote(Note note);
        bool AddNote(List<Note> notes);
        bool UpdateNote(Note note);
        bool DeleteNote(Note note);
        bool DeleteNotes(IEnumerable<Note> notes);
        bool AddCategory(Category category);
        bool UpdateCategory(Category category);
        bool DeleteCategory(Category category, bool deleteNotes);
        byte[] GetData(Note note);
        List<Note> GetNotes();
        List<Note> GetNotes(Category category);
        List<Category> GetCategories();
    }
}
