/*
 * Shows and applies the preferences dialog: the constructor loads stored settings and registry
 * state into the controls, the user edits them, and the Closing handler decides what is kept. The
 * database path dialog opened from here writes the path and type into settings directly, so this
 * window remembers the values from when it opened and writes them back if it closes without OK. On
 * OK, Settings_Saved must first accept the path, and may load a new view model into the main
 * window, before the other controls are saved and autorun is written to the registry. Language
 * changes take effect at once and are reverted on cancel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ELLocalization;
using Microsoft.Win32;
using System.Reflection;

namespace ElNotes
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Localization dictionary taken from the "LDict" resource; supplies the language list and
        /// every localized string shown by this window.
        /// </summary>
        MyLocalization myLanguageResourceDictionary;
        /// <summary>
        /// Language active when the window opened, restored by the Closing handler when the dialog
        /// is not confirmed.
        /// </summary>
        System.Globalization.CultureInfo OldLanguage = null;

        /// <summary>
        /// Path and type from when the window opened (old) and as last accepted from the path
        /// dialog (current); the old pair is written back on cancel and oldDatabasePath decides
        /// whether data must be reloaded.
        /// </summary>
        string oldDatabasePath = "";
        string currentDatabasePath = "";
        DBType oldDBType;
        DBType currentDBType;

        string buffDBPath="";

        public SettingsWindow()
        {
            InitializeComponent();

            myLanguageResourceDictionary = (MyLocalization)FindResource("LDict");
            oldDatabasePath = Properties.Settings.Default.DBPath;
            currentDatabasePath = Properties.Settings.Default.DBPath;

            oldDBType = (DBType)Properties.Settings.Default.DBType;
            currentDBType = (DBType)Properties.Settings.Default.DBType;

            LangBox.ItemsSource = myLanguageResourceDictionary.MyLangs;
            LangBox.DisplayMemberPath = "MyNativeName";
            // Selects the list entry whose English name matches the active language, so the box
            // opens on the current language.
            LangBox.SelectedItem = myLanguageResourceDictionary.MyLangs.First(c => c.EnglishName == myLanguageResourceDictionary.CurrentLanguage.EnglishName);
            BitrateComboBoxItemsFill();
            SpeedCBItemsFill();
            LimitRecordTimeCBItemsFill();

            DBPath_TB.Text = Properties.Settings.Default.DBPath;

            // A stored speed of zero is replaced by 1.0 and saved at once, so the lookup below
            // always has a usable value.
            if (ElNotes.Properties.Settings.Default.Speed == 0)
            {
                ElNotes.Properties.Settings.Default.Speed = 1.0;
                ElNotes.Properties.Settings.Default.Save();
            }
            // Selects the speed item by its text: a stored 1.5 becomes "150%", matching one of the
            // fixed items added by SpeedCBItemsFill.
            Speed_CB.SelectedValue = (ElNotes.Properties.Settings.Default.Speed * 100) + "%";
            Bitrate_CB.SelectedIndex = ElNotes.Properties.Settings.Default.Bitrate;
            Minimise_chb.IsChecked = ElNotes.Properties.Settings.Default.MinimiseWin;
            MinimiseWindowWhenCloseApp_chb.IsChecked = ElNotes.Properties.Settings.Default.MinimiseWindowWhenCloseApp;
            ShowAllNotesCategory_chb.IsChecked = ElNotes.Properties.Settings.Default.ShowAllCategories;
            AllowAutoUpdate_chb.IsChecked = ElNotes.Properties.Settings.Default.AllowAutoUpdate;

            // Captured before the handler is attached, and the handler is attached after the
            // initial selection, so setting SelectedItem above does not fire it during
            // construction.
            OldLanguage = myLanguageResourceDictionary.CurrentLanguage;
            LangBox.SelectionChanged += new SelectionChangedEventHandler(LangBox_SelectionChanged);
            AutoRun_chb.IsChecked = isAutoRun();

            LimitRecTime_chb.IsChecked = ElNotes.Properties.Settings.Default.IsLimitRecTime;
            // Stored limits run 1 to 20 while list indexes run 0 to 19, so a stored 5 selects
            // index 4, which shows 5.
            LimitRecTime_CB.SelectedIndex = ElNotes.Properties.Settings.Default.LimitRecTime - 1;

            // When autorun is on, minimise-on-close is forced on and saved immediately, before the
            // user confirms anything.
            if (AutoRun_chb.IsChecked==true)
            {
                if (MinimiseWindowWhenCloseApp_chb.IsChecked == false)
                {
                    ElNotes.Properties.Settings.Default.MinimiseWindowWhenCloseApp = true;
                   ElNotes.Properties.Settings.Default.Save();
                    MinimiseWindowWhenCloseApp_chb.IsChecked = ElNotes.Properties.Settings.Default.MinimiseWindowWhenCloseApp;
                }
            }

            // Shows the localized name of the storage type; an unknown type leaves the label
            // unchanged.
            switch (oldDBType)
            {
                case DBType.DBFile:
                    DBType_Text.Text = myLanguageResourceDictionary.Dict["DatabaseFileDBTypesRadioButtonLabelText"];
                    break;
                case DBType.Folder:
                    DBType_Text.Text = myLanguageResourceDictionary.Dict["FolderDBTypesTextBlockText"];
                    break;
            }
        }
        void LimitRecordTimeCBItemsFill()
        {
            // Fills the items 1 through 20; the saved limit is the selected index plus one.
            for (int i = 1; i < 21; i++)
            {
                LimitRecTime_CB.Items.Add(i);
            }
        }
        /// <summary>
        /// Returns true only when the application's registry key exists and holds an "AutoStart"
        /// value equal to 1; a value that cannot be cast to int is caught, reported and treated as
        /// false.
        /// </summary>
        bool isAutoRun()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Bellenex Group\ElNotes", false);
            if (key!=null)
                try
                {
                    string name = "AutoStart";
                    if (key.GetValueNames().Contains(name) && (int)key.GetValue(name) == 1)
                        return true;
                }
                catch
                {
                    MessageBox.Show("Cant read Autoload setting!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error); 
                }
                finally
                {
                    // Runs on every path out of the try, including the early return, so the opened
                    // key is always closed.
                    key.Close();
                }
            return false;
        }
        /// <summary>
        /// Writes autorun state in two independent places: a launch entry under the per-user Run
        /// key and an "AutoStart" flag read back by isAutoRun; a failure in the first still lets
        /// the second be attempted.
        /// </summary>
        public void SetAutorunValue(bool autorun)
        {
            // The executable path is quoted so spaces in it survive, and "-autorun" is passed as a
            // launch argument.
            string ExePath = "\"" + Assembly.GetExecutingAssembly().Location + "\" -autorun";
            RegistryKey reg = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run\");

            try
            {
                // The Run entry is named after the application-wide "ProductID" property.
                string name = (string)System.Windows.Application.Current.Properties["ProductID"];
                if (autorun)
                    reg.SetValue(name, ExePath, RegistryValueKind.String);
                else
                {
                    // remove the value only if it exists
                    if (reg.GetValueNames().Contains(name))
                        reg.DeleteValue(name);
                }
                reg.Close();
            }
            catch
            {
                MessageBox.Show("Autoload setting FAILED!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error); 
            }
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Bellenex Group\ElNotes");
            try
            {
                string name = "AutoStart";
                // Stores 1 or 0 as a DWORD, matching the int cast in isAutoRun.
                if (autorun)
                    key.SetValue(name, 1, RegistryValueKind.DWord);
                else
                    key.SetValue(name, 0, RegistryValueKind.DWord);

                key.Close();
            }
            catch
            {
                MessageBox.Show("Autoload setting FAILED!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Rebuilds the items with the unit text of the current language; called again on language
        /// change, so it clears first. The stored Bitrate is an index into this list, where 0 means
        /// 8 and 6 means 128, and the method ends by selecting the stored index.
        /// </summary>
        void BitrateComboBoxItemsFill()
        {
            Bitrate_CB.Items.Clear();
            string kBt = myLanguageResourceDictionary.Dict["KbitPerSecondText"];
            Bitrate_CB.Items.Add("8" + kBt);
            Bitrate_CB.Items.Add("16" + kBt);
            Bitrate_CB.Items.Add("32" + kBt);
            Bitrate_CB.Items.Add("48" + kBt);
            Bitrate_CB.Items.Add("64" + kBt);
            Bitrate_CB.Items.Add("96" + kBt);
            Bitrate_CB.Items.Add("128" + kBt);
            Bitrate_CB.SelectedIndex = ElNotes.Properties.Settings.Default.Bitrate;
        }
        void SpeedCBItemsFill()
        {
            // The item texts must end in "%", because the Closing handler parses the number before
            // that sign.
            Speed_CB.Items.Add("50%");
            Speed_CB.Items.Add("75%");
            Speed_CB.Items.Add("100%");
            Speed_CB.Items.Add("150%");
            Speed_CB.Items.Add("200%");
            Speed_CB.Items.Add("250%");
            Speed_CB.Items.Add("300%");
        }
        /// <summary>
        /// Opens the path dialog modally; on confirmation it reads the type and path back from
        /// settings, where that dialog has written them.
        /// </summary>
        private void DBSettingsConfig_Button_Click(object sender, RoutedEventArgs e)
        {
            DBFilePathWindow _dbsemw = new DBFilePathWindow();
            _dbsemw.Title = myLanguageResourceDictionary.Dict["DBSettingsConfigWindowTitle"];
            _dbsemw.textTB.Text = myLanguageResourceDictionary.Dict["DBSettingsConfigWindowText"];

            _dbsemw.Owner = this;
            bool? dr = _dbsemw.ShowDialog();
            if ((dr == true) && (dr.HasValue))
            {
                currentDBType = (DBType)ElNotes.Properties.Settings.Default.DBType;
                switch (currentDBType)
                {
                    case DBType.DBFile:
                        DBType_Text.Text = myLanguageResourceDictionary.Dict["DatabaseFileDBTypesRadioButtonLabelText"];
                        break;
                    case DBType.Folder:
                        DBType_Text.Text = myLanguageResourceDictionary.Dict["FolderDBTypesRadioButtonLabelText"];
                        break;
                }
                // Tracks the accepted path so the text box and saved settings match what the path
                // dialog stored.
                currentDatabasePath = ElNotes.Properties.Settings.Default.DBPath;
                DBPath_TB.Text = ElNotes.Properties.Settings.Default.DBPath;
            }
        }
        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void LangBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switches the application language at once, then reselects the matching entry and
            // refreshes the bitrate items and storage type label so they show text in the new
            // language.
            myLanguageResourceDictionary.CurrentLanguage = (ELLocalization.MyCultureInfo)LangBox.SelectedItem;
            LangBox.SelectedItem = myLanguageResourceDictionary.MyLangs.First(c => c.EnglishName == myLanguageResourceDictionary.CurrentLanguage.EnglishName);
            BitrateComboBoxItemsFill();
            switch (currentDBType)
            {
                case DBType.DBFile:
                    DBType_Text.Text = myLanguageResourceDictionary.Dict["DatabaseFileDBTypesRadioButtonLabelText"];
                    break;
                case DBType.Folder:
                    DBType_Text.Text = myLanguageResourceDictionary.Dict["FolderDBTypesTextBlockText"];
                    break;
            }
        }
        /// <summary>
        /// Command handler for cancelling; a false DialogResult closes the window and leads the
        /// Closing handler to restore the old values.
        /// </summary>
        private void Cancel(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void SettWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult is true only after OKButtonClick; every other way of closing runs the
            // restore branch below.
            if (((SettingsWindow)sender).DialogResult == true)
            {
                if (myLanguageResourceDictionary.CurrentLanguage.Name != ((ELLocalization.MyCultureInfo)LangBox.SelectedItem).Name)
                {
                    myLanguageResourceDictionary.CurrentLanguage = (ELLocalization.MyCultureInfo)LangBox.SelectedItem;
                }
                // Returning false sets e.Cancel, which keeps the dialog open so the user can
                // correct the database path; nothing is saved until the check passes.
                if (Settings_Saved() == false)
                {
                    e.Cancel = true;
                    return;
                }
                Properties.Settings.Default.DBPath = DBPath_TB.Text;
                Properties.Settings.Default.DBType = (int)currentDBType;
                // Parses the number before "%" and scales it: "150%" gives IndexOf 3, substring
                // "150", and 1.5 stored.
                string speed = Speed_CB.SelectedValue.ToString();
                Properties.Settings.Default.Speed = (double.Parse(speed.Substring(0, speed.IndexOf('%')))) / 100;
                Properties.Settings.Default.Bitrate = Bitrate_CB.SelectedIndex;
                Properties.Settings.Default.MinimiseWin =(bool)Minimise_chb.IsChecked;
                Properties.Settings.Default.MinimiseWindowWhenCloseApp=(bool)MinimiseWindowWhenCloseApp_chb.IsChecked;
                Properties.Settings.Default.ShowAllCategories = (bool)ShowAllNotesCategory_chb.IsChecked;
                Properties.Settings.Default.IsLimitRecTime = (bool)LimitRecTime_chb.IsChecked;
                Properties.Settings.Default.AllowAutoUpdate = (bool)AllowAutoUpdate_chb.IsChecked;
                Properties.Settings.Default.LimitRecTime = LimitRecTime_CB.SelectedIndex+1; // 1 добавил на случай если ничего не выбрано по умолчанию (т. к. список начинается с нуля то при 0 берутся дефолтные 20 минут) 
                Properties.Settings.Default.Save();
                // Registry autorun is written only after all settings are saved.
                SetAutorunValue((bool)AutoRun_chb.IsChecked);
            }
            else
            {
                // Undoes what the path dialog and language box changed while the window was open.
                Properties.Settings.Default.DBPath = oldDatabasePath;
                Properties.Settings.Default.DBType = (int)oldDBType;
                Properties.Settings.Default.Save();
                myLanguageResourceDictionary.CurrentLanguage = OldLanguage;
            }
        }
        /// <summary>
        /// Returns true when the path passes checks for its type and the storage opens; shows a
        /// message and puts focus on the path box when it does not. An empty path, or a path whose
        /// kind does not match the type, such as a file path with the Folder type, gets the generic
        /// bad-path message.
        /// </summary>
        bool Settings_Saved()
        {
            {
                if (!(string.IsNullOrEmpty(DBPath_TB.Text)))
                {
                    if ((currentDBType != DBType.DBFile || System.IO.File.Exists(DBPath_TB.Text)) && (currentDBType != DBType.Folder || System.IO.Directory.Exists(DBPath_TB.Text)))
                    {
                        // A file type opens the path through DataServiceStubDB, a folder type
                        // through NoteDataService; CheckDBData then decides whether the data is
                        // usable.
                        IDataService ds = null;
                        if (currentDBType == DBType.DBFile)
                            ds = new DataServiceStubDB(DBPath_TB.Text);
                        else
                            ds = new ElNotes.Storage.NoteDataService(DBPath_TB.Text);

                        bool dbIsOk;
                        // The main window's data is reloaded only when the check passes and the
                        // path differs from the one at open time; a valid unchanged path returns
                        // true without reloading.
                        if ((dbIsOk=ds.CheckDBData()) && oldDatabasePath != DBPath_TB.Text)
                        {
                            OperationDelegate operation;
                            // Builds the new ViewModel over a Model of the checked service behind
                            // a progress bar and sets it as the main window's DataContext.
                            operation = (delegate { return new OperationResult { ResultMessage = "", ReturnedObject = new ViewModel( new Model(ds)) }; });
                            ((MainWindow)Helpers.GetWindowRef("MainWin")).DataContext = Helpers.RunLongOperationWithProgressBar(myLanguageResourceDictionary.Dict["LodingDataMessageText"], operation) as ViewModel;
                        }
                        else if(dbIsOk==false && currentDBType==DBType.DBFile)
                        {
                            MessageBox.Show(myLanguageResourceDictionary.Dict["CantOpenDBFileMessageText"]);
                            System.Windows.Input.Keyboard.Focus(DBPath_TB);
                            return false;
                        }
                        else if (dbIsOk==false && currentDBType==DBType.Folder)
                        {
                            MessageBox.Show(myLanguageResourceDictionary.Dict["CantOpenDBFolderMessageText"]);
                            System.Windows.Input.Keyboard.Focus(DBPath_TB);
                            return false;
                        }
                        return true;
                    }
                }
                MessageBox.Show(myLanguageResourceDictionary.Dict["BadDatabasePathMessageText"]);
                System.Windows.Input.Keyboard.Focus(DBPath_TB);
                return false;
            }
        }
        /// <summary>
        /// Mirrors the enabled state into the check state: enabling the box checks it, disabling it
        /// unchecks it.
        /// </summary>
        private void Autorun_chb_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
                AutoRun_chb.IsChecked = true;
            else AutoRun_chb.IsChecked = false;
        }
    }
}
