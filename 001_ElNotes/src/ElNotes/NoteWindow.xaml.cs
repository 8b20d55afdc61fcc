using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ELLocalization;

namespace ElNotes
{
    public partial class NoteWindow : Window
    {
        private SearchWindow searchWin;
        // Set once the note is saved; AddNote has already stopped the recording then.
        private bool saved;

        public NoteWindow()
        {
            InitializeComponent();
        }

        private NoteViewModel VM
        {
            get { return (NoteViewModel)DataContext; }
        }

        /// <summary> Включить запись (кнопка записи нажата) </summary>
        public void StartRecord()
        {
            VM.IsRecButtonPressed = true;
        }

        private void NoteWin_Loaded(object c, RoutedEventArgs e)
        {
            var dict = (MyLocalization)Application.Current.Resources["LDict"];
            // Only the part for the note's type is shown: the text box or the record button.
            if (VM.CurrentNote.NType == NoteTypes.Text)
            {
                NoteBodyTB.Visibility = Visibility.Visible;
                Title = dict.Dict["NewTextNoteCommandText"];
            }
            else
            {
                RecBtn.Visibility = Visibility.Visible;
                Title = dict.Dict["NewAudioNoteCommandText"];
            }
        }

        private void SaveNote()
        {
            if (VM.AddNote())
            {
                saved = true;
                Close();
            }
        }

        private void SaveNoteBtn_Click(object c, RoutedEventArgs e)
        {
            SaveNote();
        }

        private void SaveNote_Executed(object c, ExecutedRoutedEventArgs e)
        {
            SaveNote();
        }

        private void SaveNote_CanExecute(object c, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(NoteTitleTB.Text);
        }

        private void Search_Executed(object c, ExecutedRoutedEventArgs e)
        {
            // One search window per note window; it hides itself on close and is shown again.
            if (searchWin == null)
                searchWin = new SearchWindow(NoteBodyTB) { Owner = this };
            searchWin.Show();
            searchWin.Activate();
        }

        private void Search_CanExecute(object c, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = NoteBodyTB.Visibility == Visibility.Visible;
        }

        private void FindNext_Executed(object c, ExecutedRoutedEventArgs e)
        {
            searchWin.FindNext(false);
        }

        private void FindNext_CanExecute(object c, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = searchWin != null;
        }

        private void NoteWin_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // F1 toggles recording in a voice note; a held key does not toggle again.
            if (e.Key == Key.F1 && VM.CurrentNote.NType == NoteTypes.Audio)
            {
                if (!e.IsRepeat)
                    VM.IsRecButtonPressed = !VM.IsRecButtonPressed;
                e.Handled = true;
            }
        }

        private void NoteWin_PreviewKeyUp(object c, KeyEventArgs e)
        {
            // Releasing the hotkey the recording was started with stops it.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (VM.HotKey != Key.NoName && key == VM.HotKey)
                VM.IsRecButtonPressed = false;
        }

        private void Cancel_CommandBinding(object c, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void NoteWin_Closing(object c, CancelEventArgs e)
        {
            // Closing without saving stops the recording and adds nothing.
            if (!saved)
                VM.StopRecording();
        }
    }
}
