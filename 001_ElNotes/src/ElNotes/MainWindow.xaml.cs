/*
 * The main window of the notes program: it routes menu and keyboard commands to the ViewModel held
 * in DataContext, which passes them through Model to the open store. It also owns a tray icon, a
 * player for voice notes and one reusable search window. Handlers read the selection from
 * NotesList, open owned dialogs, and then call the ViewModel. Export and import run through
 * Helpers.RunLongOperationWithProgressBar, so their work is done on a background thread. Import
 * swaps in a new ViewModel, and DataContextChanged then applies the category filter to the new
 * category list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ELLocalization;
using ElNotes.Storage;

namespace ElNotes
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Localized strings from the application resources, read in the constructor and used for
        /// the tray menu, the search window title and error messages.
        /// </summary>
        MyLocalization LDict;
        /// <summary>
        /// Created in the constructor and disposed in MainWin_Closed; it stays visible while the
        /// window is hidden, so the user can bring the window back.
        /// </summary>
        System.Windows.Forms.NotifyIcon TrayIcon;
        /// <summary>
        /// One player serves every playback, so Stop in EditNoteText_Executed can end the previous
        /// voice note.
        /// </summary>
        MediaPlayer Player = new MediaPlayer();
        /// <summary>
        /// Created on the first search and reused after that; FindNext_CanExecute stays false until
        /// it exists.
        /// </summary>
        SearchWindow SearchWin;

        public MainWindow()
        {
            InitializeComponent();
            // LDict has to be set before the tray menu below takes its item text from it.
            LDict = (MyLocalization)Application.Current.Resources["LDict"];

            TrayIcon = new System.Windows.Forms.NotifyIcon();
            TrayIcon.Icon = System.Drawing.SystemIcons.Application;
            TrayIcon.Text = (string)Application.Current.Properties["ProductID"];
            // Show is needed because the window may have been Collapsed by the minimise or close
            // settings, and Activate(true) also restores a minimized window.
            TrayIcon.DoubleClick += delegate { Show(); Activate(true); };
            TrayIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            TrayIcon.ContextMenuStrip.Items.Add(LDict.Dict["ExitMenuText"], null, delegate { Application.Current.Shutdown(); });
            TrayIcon.Visible = true;
        }

        /// <summary>
        /// The cast gives null until a ViewModel is assigned, so handlers that may run before
        /// loading check DataContext themselves.
        /// </summary>
        ViewModel VM
        {
            get { return (ViewModel)DataContext; }
        }

        /// <summary>
        /// A new list is built on each read, so it does not change when the selection changes
        /// later, for example while a dialog is open.
        /// </summary>
        List<Note> SelectedNotes
        {
            get { return NotesList.SelectedItems.Cast<Note>().ToList(); }
        }

        // Окно

        /// <summary>
        /// "-t" at index 1 opens a new text note, "-a" a new voice note with the rest of the
        /// arguments; nothing happens while a note window is open or before the data is loaded
        /// (App's first activation comes while the window is shown at start).
        /// </summary>
        public void ApendArgs(string[] args)
        {
            // Arrays with fewer than two entries are ignored, and only index 1 is checked for the
            // switch.
            if (args.Length < 2 || DataContext == null || Helpers.GetWindowRef("NoteWin") != null)
                return;
            if (args[1] == "-t")
                MyCommands.NewTextNoteCommand.Execute(null, this);
            else if (args[1] == "-a")
                MyCommands.NewAudioNoteCommand.Execute(args.Skip(1).ToArray(), this);
        }

        public void Activate(bool restore)
        {
            if (restore && WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        public void SetDefaulffocus()
        {
            // The layout is updated first so the container for the selected item exists; with no
            // selection or no container, the list itself gets the focus.
            NotesList.UpdateLayout();
            var item = NotesList.ItemContainerGenerator.ContainerFromItem(NotesList.SelectedItem) as IInputElement;
            Keyboard.Focus(item ?? NotesList);
        }

        void MainWin_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // ApplyCategoryFilter reads VM, so it is skipped when DataContext is cleared.
            if (e.NewValue != null)
                ApplyCategoryFilter();
        }

        /// <summary>
        /// Category 1 is listed only while ShowAllCategories is set; if it is hidden while
        /// selected, category 2 is selected first.
        /// </summary>
        void ApplyCategoryFilter()
        {
            // First throws if the store has no category 2.
            if (!Properties.Settings.Default.ShowAllCategories && VM.SelectedCategory != null && VM.SelectedCategory.Id == 1)
                VM.SelectedCategory = VM.Categories.First(c => c.Id == 2);
            // Assigning the filter refreshes the view, and the lambda reads the setting on each
            // pass; ShowOptions_Executed calls this again after the settings dialog.
            CollectionViewSource.GetDefaultView(VM.Categories).Filter =
                c => Properties.Settings.Default.ShowAllCategories || ((Category)c).Id != 1;
        }

        // Hidden as Collapsed, which App checks to show the window again on a forwarded launch.
        void MainWin_StateChanged(object sender, EventArgs e)
        {
            // When MinimiseWin is off, the window stays minimized on the taskbar.
            if (WindowState == WindowState.Minimized && Properties.Settings.Default.MinimiseWin)
                Visibility = Visibility.Collapsed;
        }

        void MainWin_Closing(object sender, CancelEventArgs e)
        {
            if (Properties.Settings.Default.MinimiseWindowWhenCloseApp)
            {
                // The close is cancelled and the window is only hidden, so the tray icon can show
                // it again.
                e.Cancel = true;
                Visibility = Visibility.Collapsed;
            }
            else
                Application.Current.Shutdown();
        }

        void MainWin_Closed(object sender, EventArgs e)
        {
            // Disposing removes the icon from the notification area once the window has closed.
            TrayIcon.Dispose();
        }

        // Условия команд

        void NotesSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = NotesList.SelectedItems.Count > 0;
        }

        void CategoryEditable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Categories 1 and 2 can never be edited or deleted.
            e.CanExecute = DataContext != null && VM.SelectedCategory != null && VM.SelectedCategory.Id != 1 && VM.SelectedCategory.Id != 2;
        }

        bool FromCategoryList(object source)
        {
            var v = source as Visual;
            // Sources that are not a Visual, or that lie outside CatList, count as coming from the
            // notes list.
            return v != null && CatList.IsAncestorOf(v);
        }

        void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // One Delete command serves both lists, and the focused list decides what it applies
            // to.
            if (FromCategoryList(e.OriginalSource))
                CategoryEditable_CanExecute(sender, e);
            else
                NotesSelected_CanExecute(sender, e);
        }

        void FindNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SearchWin != null && NotesList.SelectedItems.Count > 0;
        }

        // Заметки

        void NewNote(NoteTypes type, Key key)
        {
            // A note started while "All Categories" (id 1) is selected is filed under category 2.
            VM.CurrentNote = new Note
            {
                Title = "",
                NType = type,
                NCategory = VM.SelectedCategory.Id == 1 ? VM.Categories.First(c => c.Id == 2) : VM.SelectedCategory
            };
            var win = new NoteWindow { Owner = this, DataContext = new NoteViewModel(VM, key) };
            // A key other than NoName means the window was opened by a hotkey, so recording starts
            // at once; NoteWindow stops it when that key is released.
            if (key != Key.NoName)
                win.StartRecord();
            // Not modal: App and ApendArgs find the open note window and leave it be.
            win.Show();
        }

        void NewTextNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewNote(NoteTypes.Text, Key.NoName);
        }

        /// <summary>
        /// The parameter, when given, is the forwarded arguments {"-a"[, key]}.
        /// </summary>
        void NewAudioNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var args = e.Parameter as string[];
            // For {"-a", "F5"} the length is 2, so the key is Helpers.GetKey("F5"); for {"-a"} or
            // no parameter, the key is NoName and recording does not start.
            NewNote(NoteTypes.Audio, args != null && args.Length > 1 ? Helpers.GetKey(args[1]) : Key.NoName);
        }

        void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FromCategoryList(e.OriginalSource))
            {
                // The category confirmation dialog gets the ViewModel as its DataContext and
                // handles the deletion itself.
                new DeleteCategoryConfirmation { Owner = this, DataContext = VM }.ShowDialog();
                return;
            }
            // The selection is copied before the dialog opens, so the notes deleted are the ones
            // that were confirmed.
            var notes = SelectedNotes;
            if (new DeleteNoteConfirmation(notes) { Owner = this }.ShowDialog() == true)
                VM.DeleteNotes(notes);
        }

        void ChangeCategory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new ChangeCategoryWindow(VM, SelectedNotes) { Owner = this, Title = MyCommands.ChangeCategoryCommand.Text }.ShowDialog();
        }

        void SelectAllNotes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NotesList.SelectAll();
        }

        void CopyNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each note becomes its title and body on separate lines, with notes separated by a
            // blank line; notes "A"/"x" and "B"/"y" give A, x, blank line, B, y.
            Clipboard.SetText(string.Join(Environment.NewLine + Environment.NewLine,
                SelectedNotes.Select(n => n.Title + Environment.NewLine + n.Body)));
        }

        void EditNoteTitle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Keyboard.Focus(NoteTitleTB);
        }

        /// <summary>
        /// A voice note is played instead: its data is written under TempPath and played at the
        /// Speed setting. A new play stops the previous one.
        /// </summary>
        void EditNoteText_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM.SelectedNote.NType != NoteTypes.Audio)
            {
                Keyboard.Focus(NoteTextTB);
                return;
            }
            Player.Stop();
            // Each play writes a file with a new name, so the file the player may still hold open
            // is never overwritten.
            string file = Path.Combine((string)Application.Current.Resources["TempPath"], Guid.NewGuid() + ".mp3");
            File.WriteAllBytes(file, VM.Model.GetData(VM.SelectedNote));
            Player.Open(new Uri(file));
            Player.Play();
            Player.SpeedRatio = Properties.Settings.Default.Speed;
        }

        void SaveNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var note = VM.SelectedNote;
            note.Title = NoteTitleTB.Text;
            // A voice note's Body names its data, so only a text note takes the text box.
            if (note.NType == NoteTypes.Text)
                note.Body = NoteTextTB.Text;
            // UpdateNotes rebuilds and re-sorts the list, and the note stays selected because it
            // is found again by reference.
            VM.UpdateNotes(new[] { note });
        }

        void FindInSelectedNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SearchWin == null)
                SearchWin = new SearchWindow(NoteTextTB) { Owner = this, Title = LDict.Dict["SearchWindowTitleText"] };
            SearchWin.Show();
            SearchWin.Activate();
        }

        void FindNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SearchWin.FindNext(false);
        }

        // Категории

        void NewCategory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var cat = new Category();
            // The dialog receives the titles already in use.
            var win = new CategoryWindow(cat, VM.Categories.Select(c => c.Title).ToArray()) { Owner = this, Title = MyCommands.NewCategoryCommand.Text };
            if (win.ShowDialog() == true)
                VM.AddCategory(cat);
        }

        void EditCategory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var cat = VM.SelectedCategory;
            // The edited category's own title is left out of that list, so the dialog does not
            // count the category against itself.
            var win = new CategoryWindow(cat, VM.Categories.Where(c => c != cat).Select(c => c.Title).ToArray()) { Owner = this, Title = MyCommands.EditCategoryCommand.Text };
            if (win.ShowDialog() == true)
                VM.UpdateCategory(cat);
        }

        // Вид

        void FilterTxt_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each filter and sort setter rebuilds the visible note list at once.
            VM.Filter = NoteTypes.Text;
        }

        void FilterAud_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VM.Filter = NoteTypes.Audio;
        }

        void FilterAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VM.Filter = null;
        }

        void SortTitle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VM.SortByDate = false;
        }

        void SortDate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VM.SortByDate = true;
        }

        // Экспорт и импорт

        /// <summary>
        /// Exports into a folder store; an empty folder gets a new one.
        /// </summary>
        void ExportToFolder(IEnumerable<Note> notes, string title)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            var target = new NoteDataService(dlg.SelectedPath);
            // Only an empty folder is set up as a new store; a folder that already has entries is
            // written to as it is.
            if (!Directory.EnumerateFileSystemEntries(dlg.SelectedPath).Any())
                target.CreateDBFile();
            Export(notes, dlg.SelectedPath, target, title);
        }

        /// <summary>
        /// Exports into an .eldb file; a file without data is created anew.
        /// </summary>
        void ExportToDB(IEnumerable<Note> notes, string title)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "(*.eldb)|*.eldb", AddExtension = true };
            if (dlg.ShowDialog() != true)
                return;
            var target = new DataServiceStubDB(dlg.FileName);
            // A file that fails CheckDBData, whether new or unreadable, is created anew before the
            // export.
            if (!target.CheckDBData())
                target.CreateDBFile();
            Export(notes, dlg.FileName, target, title);
        }

        void Export(IEnumerable<Note> notes, string path, IDataService target, string title)
        {
            // DataContext is a dependency property and cannot be read from the worker thread, so
            // the ViewModel is captured here on the UI thread.
            var vm = VM;
            OperationDelegate operation = delegate (object parameter)
            {
                vm.Export(((ExportParameter)parameter).NotesList, target);
                // An empty message means nothing is shown on success; an exception becomes the
                // message through ProgressWindow.
                return new OperationResult { ResultMessage = "" };
            };
            Helpers.RunLongOperationWithProgressBar(title, operation, new ExportParameter { ExportPath = path, NotesList = notes });
        }

        void ExportAllNotes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ToList takes every note in the store, not only the filtered and sorted list on
            // screen.
            ExportToFolder(VM.Model.Notes.ToList(), MyCommands.ExportAllNotesCommand.Text);
        }

        void ExportSelectedNotes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportToFolder(SelectedNotes, MyCommands.ExportSelectedNotesCommand.Text);
        }

        void ExportAllNotesToDB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportToDB(VM.Model.Notes.ToList(), MyCommands.ExportAllNotesToDBCommand.Text);
        }

        void ExportSelectedNotesToDB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportToDB(SelectedNotes, MyCommands.ExportSelectedNotesToDBCommand.Text);
        }

        /// <summary>
        /// Copies the source's notes into the current store, then the window gets a fresh
        /// ViewModel, as SettingsWindow does after a store change. A source that fails
        /// CheckDBData is refused with the given message.
        /// </summary>
        void Import(IDataService source, string cantOpenMessageKey)
        {
            // The source is checked on the UI thread, before the progress window opens.
            if (!source.CheckDBData())
            {
                MessageBox.Show(LDict.Dict[cantOpenMessageKey]);
                return;
            }
            var vm = VM;
            OperationDelegate operation = delegate
            {
                vm.Import(source);
                // The new ViewModel is built on the worker thread from the same store, so it
                // reloads every note, the imported ones included.
                return new OperationResult { ResultMessage = "", ReturnedObject = new ViewModel(new Model(vm.Model.DataService)) };
            };
            // The new ViewModel selects category 1, and DataContextChanged then moves the
            // selection to category 2 when category 1 is hidden.
            DataContext = Helpers.RunLongOperationWithProgressBar(LDict.Dict["LodingDataMessageText"], operation, null) as ViewModel;
        }

        void ImportFromFolder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                Import(new NoteDataService(dlg.SelectedPath), "CantOpenDBFolderMessageText");
        }

        void ImportFromDB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "(*.eldb)|*.eldb" };
            if (dlg.ShowDialog() == true)
                Import(new DataServiceStubDB(dlg.FileName), "CantOpenDBFileMessageText");
        }

        // Настройки

        void ShowOptions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
            // The settings dialog may have changed ShowAllCategories, so the filter and selection
            // are applied again.
            ApplyCategoryFilter();
        }
    }
}
