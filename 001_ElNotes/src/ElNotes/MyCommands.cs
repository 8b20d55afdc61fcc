/*
 * Defines the application's keyboard-bound commands as static RoutedUICommand objects. Each one
 * pairs a localized text with one or more key gestures. All of them are built once in the static
 * constructor, which runs on first access to any property, so the localization resource must
 * already be in Application.Current.Resources by then. The commands hold no handling logic of
 * their own. As routed commands, they act only where a CommandBinding for them exists on the
 * focused element or one of its ancestors.
 */
using System.Windows;
using System.Windows.Input;
using ELLocalization;

namespace ElNotes
{
    /// <summary>
    /// Reading any property runs the static constructor first, so callers never see an unset field.
    /// If that constructor throws, every later access to this type raises
    /// TypeInitializationException instead.
    /// </summary>
    public class MyCommands
    {
        /// <summary>
        /// Each command has a private backing field and a property with a private setter. The
        /// static constructor is the only writer, so after type initialization each property keeps
        /// returning the same command object.
        /// </summary>
        private static RoutedUICommand _newTextNoteCommand;
        public static RoutedUICommand NewTextNoteCommand
        {
            private set { _newTextNoteCommand = value; }
            get { return _newTextNoteCommand; }
        }

        private static RoutedUICommand _newAudioNoteCommand;
        public static RoutedUICommand NewAudioNoteCommand
        {
            private set { _newAudioNoteCommand = value; }
            get { return _newAudioNoteCommand; }
        }

        private static RoutedUICommand _newCategoryCommand;
        public static RoutedUICommand NewCategoryCommand
        {
            private set { _newCategoryCommand = value; }
            get { return _newCategoryCommand; }
        }

        private static RoutedUICommand _saveNoteCommand;
        public static RoutedUICommand SaveNoteCommand
        {
            private set { _saveNoteCommand = value; }
            get { return _saveNoteCommand; }
        }

        private static RoutedUICommand _filterCommandTxt;
        public static RoutedUICommand FilterCommandTxt
        {
            private set { _filterCommandTxt = value; }
            get { return _filterCommandTxt; }
        }

        private static RoutedUICommand _filterCommandAud;
        public static RoutedUICommand FilterCommandAud
        {
            private set { _filterCommandAud = value; }
            get { return _filterCommandAud; }
        }

        private static RoutedUICommand _filterCommandAll;
        public static RoutedUICommand FilterCommandAll
        {
            private set { _filterCommandAll = value; }
            get { return _filterCommandAll; }
        }

        private static RoutedUICommand _sortCommandTitle;
        public static RoutedUICommand SortCommandTitle
        {
            private set { _sortCommandTitle = value; }
            get { return _sortCommandTitle; }
        }

        private static RoutedUICommand _sortCommandDate;
        public static RoutedUICommand SortCommandDate
        {
            private set { _sortCommandDate = value; }
            get { return _sortCommandDate; }
        }

        private static RoutedUICommand _exportAllNotesCommand;
        public static RoutedUICommand ExportAllNotesCommand
        {
            private set { _exportAllNotesCommand = value; }
            get { return _exportAllNotesCommand; }
        }

        private static RoutedUICommand _exportSelectedNotesCommand;
        public static RoutedUICommand ExportSelectedNotesCommand
        {
            private set { _exportSelectedNotesCommand = value; }
            get { return _exportSelectedNotesCommand; }
        }

        private static RoutedUICommand _exportAllNotesToDBCommand;
        public static RoutedUICommand ExportAllNotesToDBCommand
        {
            private set { _exportAllNotesToDBCommand = value; }
            get { return _exportAllNotesToDBCommand; }
        }

        private static RoutedUICommand _exportSelectedNotesToDBCommand;
        public static RoutedUICommand ExportSelectedNotesToDBCommand
        {
            private set { _exportSelectedNotesToDBCommand = value; }
            get { return _exportSelectedNotesToDBCommand; }
        }

        private static RoutedUICommand _importFromFolderCommand;
        public static RoutedUICommand ImportFromFolderCommand
        {
            private set { _importFromFolderCommand = value; }
            get { return _importFromFolderCommand; }
        }

        private static RoutedUICommand _importFromDBCommand;
        public static RoutedUICommand ImportFromDBCommand
        {
            private set { _importFromDBCommand = value; }
            get { return _importFromDBCommand; }
        }

        private static RoutedUICommand _selectAllNotesCommand;
        public static RoutedUICommand SelectAllNotesCommand
        {
            private set { _selectAllNotesCommand = value; }
            get { return _selectAllNotesCommand; }
        }

        private static RoutedUICommand _copyNoteCommand;
        public static RoutedUICommand CopyNoteCommand
        {
            private set { _copyNoteCommand = value; }
            get { return _copyNoteCommand; }
        }

        private static RoutedUICommand _searchCommand;
        public static RoutedUICommand SearchCommand
        {
            private set { _searchCommand = value; }
            get { return _searchCommand; }
        }

        private static RoutedUICommand _findNextInSelectedNoteMenuCommand;
        public static RoutedUICommand FindNextInSelectedNoteMenuCommand
        {
            private set { _findNextInSelectedNoteMenuCommand = value; }
            get { return _findNextInSelectedNoteMenuCommand; }
        }

        private static RoutedUICommand _findInSelectedNoteCommand;
        public static RoutedUICommand FindInSelectedNoteCommand
        {
            private set { _findInSelectedNoteCommand = value; }
            get { return _findInSelectedNoteCommand; }
        }

        private static RoutedUICommand _findNextInSelectedNoteCommand;
        public static RoutedUICommand FindNextInSelectedNoteCommand
        {
            private set { _findNextInSelectedNoteCommand = value; }
            get { return _findNextInSelectedNoteCommand; }
        }

        private static RoutedUICommand _deleteNoteCommand;
        public static RoutedUICommand DeleteNoteCommand
        {
            private set { _deleteNoteCommand = value; }
            get { return _deleteNoteCommand; }
        }

        private static RoutedUICommand _editCategoryCommand;
        public static RoutedUICommand EditCategoryCommand
        {
            private set { _editCategoryCommand = value; }
            get { return _editCategoryCommand; }
        }

        private static RoutedUICommand _editNoteTitleCommand;
        public static RoutedUICommand EditNoteTitleCommand
        {
            private set { _editNoteTitleCommand = value; }
            get { return _editNoteTitleCommand; }
        }

        private static RoutedUICommand _editNoteTextCommand;
        public static RoutedUICommand EditNoteTextCommand
        {
            private set { _editNoteTextCommand = value; }
            get { return _editNoteTextCommand; }
        }

        private static RoutedUICommand _showOptionsCommand;
        public static RoutedUICommand ShowOptionsCommand
        {
            private set { _showOptionsCommand = value; }
            get { return _showOptionsCommand; }
        }

        private static RoutedUICommand _changeCategoryCommand;
        public static RoutedUICommand ChangeCategoryCommand
        {
            private set { _changeCategoryCommand = value; }
            get { return _changeCategoryCommand; }
        }

        /// <summary>
        /// Builds every command in one pass. The display text is read from the localization
        /// dictionary only here, so switching language later leaves the Text of commands already
        /// created unchanged.
        /// </summary>
        static MyCommands()
        {
            // Needs a running Application whose resources hold an entry under LDict of type
            // MyLocalization. A missing entry leaves locDict null and the first Dict access
            // throws; a wrong type fails the cast. Either way the failure surfaces as
            // TypeInitializationException.
            MyLocalization locDict = (MyLocalization)Application.Current.Resources["LDict"];

            // A new collection is created before each command so that gestures added for earlier
            // commands are not carried into later ones. The third KeyGesture argument is only the
            // display string shown beside menu items; the Key and ModifierKeys arguments decide
            // what actually triggers the command.
            InputGestureCollection inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.N, ModifierKeys.Control, "Ctrl+N"));
            NewTextNoteCommand = new RoutedUICommand(locDict.Dict["NewTextNoteCommandText"], "NewTextNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.N, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+N"));
            NewAudioNoteCommand = new RoutedUICommand(locDict.Dict["NewAudioNoteCommandText"], "NewAudioNoteCommand", typeof(MyCommands), inputs);

            // All new-item commands use N: Ctrl for a text note, Ctrl+Shift for an audio note and
            // Ctrl+Alt for a category.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.N, ModifierKeys.Alt | ModifierKeys.Control, "Ctrl+Alt+N"));
            NewCategoryCommand = new RoutedUICommand(locDict.Dict["NewCategoryCommandText"], "NewCategoryCommand", typeof(MyCommands), inputs);

            // D5, D6 and D7 are the top-row digit keys, not the number pad. The gesture matches on
            // the key and modifiers, whatever character Shift would produce. Ctrl+Shift+5, 6 and 7
            // map to all, text and voice notes in that order, even though the statements below run
            // all, voice, text.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.D5, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+5"));
            // The Name strings of the filter and sort commands (ShowAllNotes, ShowVoiceNotes,
            // ShowTextNotes, SortByName, SortByLastModified) differ from their property names.
            // Code that compares RoutedUICommand.Name must use these values.
            FilterCommandAll = new RoutedUICommand(locDict.Dict["ShowAllNotesCommandText"], "ShowAllNotes", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.D7, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+7"));
            FilterCommandAud = new RoutedUICommand(locDict.Dict["ShowVoiceNotesCommandText"], "ShowVoiceNotes", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.D6, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+6"));
            FilterCommandTxt = new RoutedUICommand(locDict.Dict["ShowTextNotesCommandText"], "ShowTextNotes", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.D1, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+1"));
            // Sorting uses Ctrl+Shift+1 and Ctrl+Shift+2, which stay apart from the 5 to 7 filter
            // gestures above.
            SortCommandTitle = new RoutedUICommand(locDict.Dict["SortByNameCommandText"], "SortByName", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.D2, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+2"));
            SortCommandDate = new RoutedUICommand(locDict.Dict["SortByLastModifiedCommandText"], "SortByLastModified", typeof(MyCommands), inputs);

            // The export commands follow one pattern. The Shift variant covers all notes and the
            // plain Ctrl variant covers the selection, with S for file export and T for the
            // database export further down.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.S, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+S"));
            ExportAllNotesCommand = new RoutedUICommand(locDict.Dict["ExportAllNotesCommandText"], "ExportAllNotesCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S"));
            // Ctrl+S is also given to SaveNoteCommand below. Which of the two a key press runs
            // depends on which command's CommandBinding the routed key reaches first, going out
            // from the focused element.
            ExportSelectedNotesCommand = new RoutedUICommand(locDict.Dict["ExportSelectedNotesCommandText"], "ExportSelectedNotesCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.A, ModifierKeys.Control, "Ctrl+A"));
            SelectAllNotesCommand = new RoutedUICommand(locDict.Dict["SelectAllNotesCommandText"], "SelectAllNotesCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.C, ModifierKeys.Control, "Ctrl+C"));
            CopyNoteCommand = new RoutedUICommand(locDict.Dict["CopyNoteCommandText"], "CopyNoteCommand", typeof(MyCommands), inputs);

            // Delete, F2, F3 and Enter are the only keys here used without a modifier. Every
            // letter and digit key in this constructor carries Ctrl.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.Delete, ModifierKeys.None, "Delete"));
            DeleteNoteCommand = new RoutedUICommand(locDict.Dict["DeleteNoteCommandText"], "DeleteNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F2, ModifierKeys.Control, "Ctrl+F2"));
            // Ctrl+F2 goes to the category command, while plain F2, assigned at the end, goes to
            // EditNoteTitleCommand. The modifier alone tells the two apart.
            EditCategoryCommand = new RoutedUICommand(locDict.Dict["EditCategoryCommandText"], "EditCategoryCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S"));
            // Unlike most commands here, SaveNoteCommand takes no text from the dictionary, so
            // anything that shows a command's Text gets nothing from it.
            SaveNoteCommand = new RoutedUICommand("", "SaveNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.T, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+T"));
            ExportAllNotesToDBCommand = new RoutedUICommand(locDict.Dict["ExportAllNotesToDBCommandText"], "ExportAllNotesToDBCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.T, ModifierKeys.Control, "Ctrl+T"));
            ExportSelectedNotesToDBCommand = new RoutedUICommand(locDict.Dict["ExportSelectedNotesToDBCommandText"], "ExportSelectedNotesToDBCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.I, ModifierKeys.Control, "Ctrl+I"));
            ImportFromFolderCommand = new RoutedUICommand(locDict.Dict["ImportFromFolderCommandText"], "ImportFromFolderCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.J, ModifierKeys.Control, "Ctrl+J"));
            ImportFromDBCommand = new RoutedUICommand(locDict.Dict["ImportFromDBCommandText"], "ImportFromDBCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.O, ModifierKeys.Shift | ModifierKeys.Control, "Ctrl+Shift+O"));
            // Its text comes from the OptionsMenuText key rather than a key ending in CommandText,
            // unlike most commands here.
            ShowOptionsCommand = new RoutedUICommand(locDict.Dict["OptionsMenuText"], "ShowOptionsCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F"));
            // Ctrl+F is registered on both FindInSelectedNoteCommand and SearchCommand below. As
            // with Ctrl+S, the one that runs is whichever has a matching CommandBinding reached
            // first along the route.
            FindInSelectedNoteCommand = new RoutedUICommand(locDict.Dict["FindInSelectedNoteCommandText"], "FindInSelectedNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F3, ModifierKeys.None, "F3"));
            FindNextInSelectedNoteCommand = new RoutedUICommand(locDict.Dict["FindNextInSelectedNoteCommandText"], "FindNextInSelectedNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F"));
            SearchCommand = new RoutedUICommand(locDict.Dict["SearchCommandText"], "SearchCommand", typeof(MyCommands), inputs);

            // This builds a second, separate command with the same display text, Name string and
            // F3 gesture as FindNextInSelectedNoteCommand.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F3, ModifierKeys.None, "F3"));
            // Routed commands are matched by object, not by Name. A CommandBinding for
            // FindNextInSelectedNoteCommand therefore does not handle this menu variant, and each
            // needs its own binding.
            FindNextInSelectedNoteMenuCommand = new RoutedUICommand(locDict.Dict["FindNextInSelectedNoteCommandText"], "FindNextInSelectedNoteCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.M, ModifierKeys.Control, "Ctrl+M"));
            ChangeCategoryCommand = new RoutedUICommand(locDict.Dict["ChangeCategoryCommandText"], "ChangeCategoryCommand", typeof(MyCommands), inputs);

            // This command is given two gestures, so both Enter and Ctrl+Enter raise it.
            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.Enter, ModifierKeys.None, "Enter"));
            inputs.Add(new KeyGesture(Key.Enter, ModifierKeys.Control, "Ctrl+Enter"));
            // Like SaveNoteCommand, EditNoteTextCommand gets no dictionary text.
            EditNoteTextCommand = new RoutedUICommand("", "EditNoteTextCommand", typeof(MyCommands), inputs);

            inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.F2, ModifierKeys.None, "F2"));
            // The last command built. Its text comes from the EditNoteTitleMenuText key, and plain
            // F2 triggers it.
            EditNoteTitleCommand = new RoutedUICommand(locDict.Dict["EditNoteTitleMenuText"], "EditNoteTitleCommand", typeof(MyCommands), inputs);
        }
    }
}
