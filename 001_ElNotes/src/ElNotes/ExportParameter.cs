/*
 * A plain holder that pairs a target export path with the notes to export, so both can be passed
 * together as one object.
 */
using System.Collections.Generic;
using System.Windows;
using ElNotes.Storage;
namespace ElNotes
{
    public class ExportParameter
    {
        private string PExportPath;
        private IEnumerable<Note> PNotesList;
        public string ExportPath
        {
            get { return PExportPath; }
            set { PExportPath = value; }
        }

        public IEnumerable<Note> NotesList
        {
            get { return PNotesList; }
            set { PNotesList = value; }
        }		
    }    
}
