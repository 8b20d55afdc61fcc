/*
 * A modal window where the user picks how notes are stored, either as one .eldb file or as a
 * folder, and where that storage lives. The radio buttons set TempDBType, and the three button
 * handlers (create new, use default location, open existing) branch on it. Each successful path
 * writes DBType and DBPath to Settings.Default, saves them, and sets DialogResult to true, which
 * closes the window. A failed check or a cancelled dialog leaves the settings unchanged and the
 * window open, with one exception: the overwrite branches of the default-location handler save the
 * settings before recreating the data.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Forms;
using ELLocalization;
using ElNotes.Storage;
using ElNotes.Properties;
namespace ElNotes
{
    /// <summary>
    /// Interaction logic for DBFilePathWindow.xaml
    /// </summary>
    public partial class DBFilePathWindow : Window
    {
        /// <summary>
        /// Localized strings taken from the "LDict" resource and used for dialog titles and
        /// messages.
        /// </summary>
        MyLocalization TempLocalization;
        /// <summary>
        /// The storage kind currently selected, read by every button handler to choose between the
        /// file branch and the folder branch.
        /// </summary>
        DBType TempDBType;
        /// <summary>
        /// Create new DBFilePathWindow class instance 
        /// </summary>
        public DBFilePathWindow()
        {
            InitializeComponent();
            // FindResource looks in the window's resources and then the application's, and throws
            // if "LDict" is not found.
            this.TempLocalization = (MyLocalization)FindResource("LDict");
            // The setting holds the enum as an int. A value that matches neither case checks no
            // button, and TempDBType keeps that value, so no button handler branch runs until a
            // radio button is focused.
            this.TempDBType = (DBType)Settings.Default.DBType;
            switch (this.TempDBType)
            {
                case DBType.DBFile:
                    this.ElDB_RB.IsChecked = true;
                    break;
                case DBType.Folder:
                    this.Folder_RB.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Focusing a radio button, for example by tabbing to it, also checks it. TempDBType is
        /// then taken from whichever button is checked, and stays unchanged if neither is.
        /// </summary>
        private void GotFocusEvent(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton s = sender as System.Windows.Controls.RadioButton;
            if (s != null) s.IsChecked = true;
            if (this.ElDB_RB.IsChecked == true) this.TempDBType = DBType.DBFile;
            else if (this.Folder_RB.IsChecked == true) this.TempDBType = DBType.Folder;
        }

        private void CreateNewDBConnection(object sender, RoutedEventArgs e)
        {
            if (this.TempDBType == DBType.DBFile)
            {
                SaveFileDialog SVF = new SaveFileDialog();
                SVF.Title = TempLocalization.Dict["CrateNewDBFileWindowTitle"];
                SVF.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SVF.Filter = "(*.eldb)|*.eldb";
                SVF.AddExtension = true;
                SVF.ValidateNames = true;
                // The dialog's return value is ignored. A cancel is detected by FileName still
                // being empty at the check below.
                SVF.ShowDialog();
                if (!string.IsNullOrEmpty(SVF.FileName))
                {
                    // The file is created before the settings are written, so if CreateDBFile
                    // throws, the stored path is left as it was.
                    DataServiceStubDB DB = new DataServiceStubDB(SVF.FileName);
                    DB.CreateDBFile();
                    Settings.Default.DBPath = SVF.FileName;
                    Settings.Default.DBType = (int)DBType.DBFile;
                    Settings.Default.Save();
                    // Setting DialogResult closes the window. This only works when the window was
                    // opened with ShowDialog.
                    this.DialogResult = true;
                }
            }
            else if (this.TempDBType == DBType.Folder)
            {
                FolderBrowserDialog FLDB = new FolderBrowserDialog();
                FLDB.Description = TempLocalization.Dict["ChooseNEWDBFolder_FolderBrowserDialog"];
                // Reopens the folder browser until the user picks a usable folder or cancels. QQ
                // is cleared only on success or on cancel.
                Boolean QQ = true;
                while (QQ)
                {
                    if (FLDB.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        NoteDataService DB = new NoteDataService(FLDB.SelectedPath);
                        // An existing folder that already holds any file or subfolder is refused
                        // with a message and the loop asks again. A path that does not exist
                        // passes this check.
                        if (Directory.Exists(FLDB.SelectedPath)&&Directory.EnumerateFileSystemEntries(FLDB.SelectedPath).Count() > 0)
                        {
                            System.Windows.MessageBox.Show(TempLocalization.Dict["DirectoryIsNotEmptyMessageText"]);
                        }
                        else
                        {
                            DB.CreateDBFile();
                            Settings.Default.DBPath = FLDB.SelectedPath;
                            Settings.Default.DBType = (int)DBType.Folder;
                            Settings.Default.Save();
                            QQ = false;
                            this.DialogResult = true;
                        }
                    }
                    else QQ = false;
                }
            }
        }

        public void DefaultButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Find user documents folder
            DirectoryInfo DefaultDataDir;
            // CreateDirectory also returns the directory when it already exists. Any failure shows
            // a fixed English message and leaves without touching the settings.
            try
            {
                DefaultDataDir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ElNotes"));
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Can`t find User Documents folder", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.TempDBType == DBType.DBFile)
            {
                // Find DB file. If file already exists - make dialog
                string DefaultDataFilePath = Path.Combine(DefaultDataDir.FullName, "ElNotesUserData.eldb");
                DataServiceStubDB DB = new DataServiceStubDB();
                // The user is asked only when the file exists and passes CheckDBData. A missing
                // file, or an existing one that fails the check, goes to the else branch and is
                // created without asking.
                if (File.Exists(DefaultDataFilePath) && DB.CheckDBData(DefaultDataFilePath))
                {
                    // No keeps the existing data and points the settings at it. Yes recreates the
                    // storage. Cancel sets nothing, so the window stays open.
                    MessageBoxResult MBR = System.Windows.MessageBox.Show(TempLocalization.Dict["FileAlredyExistsMessageText"], "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (MBR == MessageBoxResult.No)
                    {
                        Settings.Default.DBType = (int)DBType.DBFile;
                        Settings.Default.DBPath = DefaultDataFilePath;
                        Settings.Default.Save();
                        this.DialogResult = true;
                    }
                    if (MBR == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // The settings are saved before the file is recreated. If creation
                            // throws, the settings already point at the default path and only the
                            // error message is shown.
                            Settings.Default.DBType = (int)DBType.DBFile;
                            Settings.Default.DBPath = DefaultDataFilePath;
                            Settings.Default.Save();
                            DataServiceStubDB OctaService = new DataServiceStubDB();
                            OctaService.CreateDBFile();
                            this.DialogResult = true;
                        }
                        catch (Exception)
                        {
                            System.Windows.MessageBox.Show(TempLocalization.Dict["CantDeleteFileMessageText"]);
                        }
                    }
                }
                else
                {
                    // The default file path is stored first, then the storage is created and the
                    // window closes.
                    Settings.Default.DBType = (int)DBType.DBFile;
                    Settings.Default.DBPath = DefaultDataFilePath;
                    Settings.Default.Save();
                    DataServiceStubDB OctaService = new DataServiceStubDB();
                    OctaService.CreateDBFile();
                    this.DialogResult = true;
                }
            }
            else if (this.TempDBType == DBType.Folder)
            {
                // Find DB Folder. If folder already exists - make dialog
                string DefaultDataFolderPath = Path.Combine(DefaultDataDir.FullName, "ElNotesUserData");
                NoteDataService DB = new NoteDataService(DefaultDataFolderPath);
                // The prompt appears only for an existing, non-empty folder that passes
                // CheckDBData. An empty or failing folder falls through to the else branch and is
                // set up without asking.
                if (Directory.Exists(DefaultDataFolderPath) && Directory.EnumerateFileSystemEntries(DefaultDataFolderPath).Count() > 0 && DB.CheckDBData())
                {
                    MessageBoxResult MBR = System.Windows.MessageBox.Show(TempLocalization.Dict["DirectoryAlredyExistsMessageText"], "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (MBR == MessageBoxResult.No)
                    {
                        Settings.Default.DBType = (int)DBType.Folder;
                        Settings.Default.DBPath = DefaultDataFolderPath;
                        Settings.Default.Save();
                        this.DialogResult = true;
                    }
                    if (MBR == MessageBoxResult.Yes)
                    {                        
                        try
                        {
                            Settings.Default.DBType = (int)DBType.Folder;
                            Settings.Default.DBPath = DefaultDataFolderPath;
                            Settings.Default.Save();
                            // Deletes the whole folder recursively before recreating the storage.
                            // The settings are already saved at this point, so a failed delete
                            // leaves them pointing at this folder.
                            Directory.Delete(DefaultDataFolderPath, true);
                            DB.CreateDBFile();
                            this.DialogResult = true;
                        }
                        catch (Exception)
                        {
                            System.Windows.MessageBox.Show(TempLocalization.Dict["CantDeleteDirectoryMessageText"]);
                        }
                    }
                }
                else
                {
                    Settings.Default.DBType = (int)DBType.Folder;
                    Settings.Default.DBPath = DefaultDataFolderPath;
                    Settings.Default.Save();
                    // CreateDirectory does nothing when the folder exists, so an empty or failing
                    // folder is reused as it is.
                    Directory.CreateDirectory(DefaultDataFolderPath);
                    DB.CreateDBFile();
                    this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Closes with true without changing any setting.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Closes with false, leaving the settings unchanged.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (this.TempDBType == DBType.DBFile)
            {
                // Choose DB file
                OpenFileDialog OFD = new OpenFileDialog();
                OFD.Filter = "(*.eldb)|*.eldb";
                // The result is ignored here too; an empty FileName means the user cancelled.
                OFD.ShowDialog();
                if (!string.IsNullOrEmpty(OFD.FileName) && File.Exists(OFD.FileName))
                {
                    DataServiceStubDB DB = new DataServiceStubDB();
                    // The file is validated before the settings change. An invalid file shows a
                    // message and the window stays open for another try.
                    if (DB.CheckDBData(OFD.FileName))
                    {
                        Settings.Default.DBType = (int)DBType.DBFile;
                        Settings.Default.DBPath = OFD.FileName;
                        Settings.Default.Save();
                        this.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(TempLocalization.Dict["CantOpenDBFileMessageText"]);
                    }
                }
            }
            else if (this.TempDBType == DBType.Folder)
            {
                // Choose DB folder
                FolderBrowserDialog FLDB = new FolderBrowserDialog();
                FLDB.Description = TempLocalization.Dict["ChooseDBFolder_FolderBrowserDialog"];
                // Requires OK plus a non-empty path to a folder that exists before the folder's
                // data is checked.
                if (FLDB.ShowDialog() == System.Windows.Forms.DialogResult.OK
                    && !string.IsNullOrEmpty(FLDB.SelectedPath) && Directory.Exists(FLDB.SelectedPath))
                {
                    NoteDataService DB = new NoteDataService(FLDB.SelectedPath);
                    if (DB.CheckDBData())
                    {
                        Settings.Default.DBType = (int)DBType.Folder;
                        Settings.Default.DBPath = FLDB.SelectedPath;
                        Settings.Default.Save();
                        this.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(TempLocalization.Dict["CantOpenDBFolderMessageText"]);
                    }
                }
            }
        }
    }
}
