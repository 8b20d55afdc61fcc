/*
 * Starts the notes application as a single running copy. OnStartup prepares folders, localization,
 * the main window and its title, then picks or creates the note database and builds the view
 * model, with a progress bar unless launched with -autorun. Later launches pass their command line
 * to SingleInstanceDelegate on the running copy, which can shut it down, bring it forward, or open
 * a text or audio note. A hook on the main window drops title changes, so the title computed at
 * startup stays in the caption. AutoUpdateCheck starts an external updater at most once per
 * process, and CheckSNInfo with CanPingNetwork handles serial registration.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using ELLocalization;
using ElNotes.Storage;

namespace ElNotes
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(oPJQ4nX5PReHCgL2Eaf.LicenseKeyProvider))]
    public partial class App : Application
    {
        /// <summary>
        /// Win32 import used in OnStartup to register the process for restart by Windows, with an
        /// empty argument string.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int RegisterApplicationRestart([MarshalAs(UnmanagedType.LPWStr)] string commandLineArgs, int flags);
    
        /// <summary>
        /// Used by WndProc to write the caption directly, outside WPF's Title property.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowText(IntPtr hWnd, string text);

        /// <summary>
        /// Created in OnStartup with initial ownership and kept in this field for the process
        /// lifetime. Whether this copy may run is decided separately by ApplicationInstanceManager.
        /// </summary>
        private Mutex HMutex;
        /// <summary>
        /// Set by the first AutoUpdateCheck call that passes the settings check and never cleared,
        /// so startup and later activations together launch the updater at most once.
        /// </summary>
        private bool wasAutoUpdateSp;
        /// <summary>
        /// Keeps the main window's HwndSource, which carries the WndProc hook.
        /// </summary>
        private HwndSource source;
        /// <summary>
        /// Title chosen from license state in OnStartup. WndProc writes this exact text back into
        /// the caption.
        /// </summary>
        private string mainWindowTitle = "";
        /// <summary>
        /// Re-entrancy guard: WndProc clears it around its own SetWindowText so that the WM_SETTEXT
        /// this triggers passes through instead of being dropped.
        /// </summary>
        private bool canBlock = true;

        #region Close Win32
        /// <summary>
        /// Every WM_SETTEXT reaching the window is marked handled and so discarded, which stops
        /// later title changes from reaching the caption. On message 0xAE the guard is lowered, the
        /// stored title is pushed with SetWindowText, and the guard is raised again. Its own
        /// WM_SETTEXT arrives while canBlock is false, so the first check returns it unhandled. Any
        /// other message returns zero unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (canBlock == false)
                return IntPtr.Zero;
            if (msg == 0xC) //WM_SETTEXT
            {
                handled = true;
                return IntPtr.Zero;
            }

            if (canBlock && (msg == 0xae)) //WM_NCUAHDRAWCAPTION
            {
                canBlock = false;
                SetWindowText(hwnd, mainWindowTitle);
                canBlock = true;
                handled = true;
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
        #endregion
        protected override void OnStartup(StartupEventArgs e)
        {
            // Explicit mode keeps the app alive while windows are hidden, collapsed or shown as
            // dialogs during startup. Each failure path below therefore ends the process itself
            // with Shutdown or Environment.Exit.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            bool createdNew;
            HMutex = new Mutex(true, "ElNotesMutexName", out createdNew);

           
            // Clearing and saving the flag makes Upgrade run only on the first start that finds it
            // set.
            if (ElNotes.Properties.Settings.Default.IsFirstStart)
            {
                ElNotes.Properties.Settings.Default.Upgrade();
                ElNotes.Properties.Settings.Default.IsFirstStart = false;
                ElNotes.Properties.Settings.Default.Save();
            }
            try
            {
                // If another copy is already running, it receives this launch's arguments through
                // SingleInstanceDelegate, and this copy ends without creating a window.
                if (!SingleInstanceApplication.ApplicationInstanceManager.CreateSingleInstance(Assembly.GetExecutingAssembly().GetName().Name,
                    SingleInstanceDelegate, null))
                {
                    // The return skips all remaining setup, including base.OnStartup, for the copy
                    // that yields to the running one.
                    Application.Current.Shutdown(0);
                    return;
                }

                // ReadAutoRunElNotes builds the autorun path from Environment.CurrentDirectory, so
                // the working directory must be set to the executable's folder first.
                var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Directory.SetCurrentDirectory(exeDir);
                
                // CreateDirectory returns the folder if it already exists. Its full path is
                // published as the TempPath resource, which OnExit deletes recursively.
                var tmpDir =
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BellenexGroup",
                        "ElNotes"));
                Application.Current.Resources.Add("TempPath", tmpDir.FullName);
                
                try
                {
                    Application.Current.Properties.Add("ProductID", "ElNotes");
                    // Every later title and message in this method is read from the "LDict"
                    // resource. Any exception in this block ends the process with code 3 before a
                    // window exists. ReadAutoRunElNotes swallows its own errors and never reaches
                    // this catch.
                    App.Current.Resources.Add("LDict", new MyLocalization("ElNotes", true));
                    RegisterApplicationRestart("", 8);
                    ReadAutoRunElNotes();
                }
                catch (Exception)
                {
                    MessageBox.Show("Error reading localization files", "Application ERROR",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(3);
                    return;
                }
                MainWindow = new MainWindow();

                // Under -autorun the window is shown minimized and then collapsed, so it gets a
                // native window for the hook below while staying out of view.
                // SingleInstanceDelegate shows it again later.
                if (e.Args.Length != 0 && e.Args[0] == "-autorun")
                {
                    MainWindow.WindowState = WindowState.Minimized;
                    MainWindow.Show();
                    MainWindow.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MainWindow.Show();
                }

                // With a license, a serial string starting with '1' gives the plain product name.
                // Any other serial gives a space followed by the localized text. Without a
                // license, the same localized text is used as a format string and filled with the
                // difference of the two evaluation values.
                if (AVisS1Xang44XurT5KG.LicenseState.IsLicensed())
                {
                    string SNS = ElConnectNet.ElConnect.GetSN_S("ElNotes");
                    // Only the first character of the serial string is checked. An empty string
                    // here would make First() throw, and that exception is caught by the outer
                    // catch, which shows it and shuts the app down.
                    if (SNS.First() == '1')
                    {
                        mainWindowTitle = "ElNotes";
                    }
                    else
                    {
                        mainWindowTitle = " " + (Application.Current.Resources["LDict"] as MyLocalization).Dict["PersonalLicenseMainWindowTitleText"];
                    }
                }
                else
                {
                    mainWindowTitle = string.Format((Application.Current.Resources["LDict"] as MyLocalization).Dict["PersonalLicenseMainWindowTitleText"],
                        (AVisS1Xang44XurT5KG.LicenseState.GetEvaluationTime() - AVisS1Xang44XurT5KG.LicenseState.GetEvaluationTimeCurrent()).ToString());
                }
                MainWindow.Title = mainWindowTitle;

                // The hook is attached only after Title has been set, so that assignment reaches
                // the caption while later WM_SETTEXT messages are dropped.
                source = PresentationSource.FromVisual(MainWindow) as HwndSource;
                source.AddHook(WndProc);

                // With no stored path, the default is ElNotesUserData.eldb in an ElNotes folder
                // under Documents. All three branches store DBType 0 and that path, and save them
                // before a fresh DataServiceStubDB runs CreateDBFile without a file name argument.
                // Only an existing file that passes CheckDBData is kept without creating a new
                // database.
                if (string.IsNullOrEmpty(ElNotes.Properties.Settings.Default.DBPath))
                {
                    var dir =
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ElNotes"));
                    var fname = Path.Combine(dir.FullName, "ElNotesUserData.eldb");
                    DataServiceStubDB dsTemp = new DataServiceStubDB();
                    if (File.Exists(fname))
                    {
                        if (dsTemp.CheckDBData(fname))
                        {
                            ElNotes.Properties.Settings.Default.DBType = 0;
                            ElNotes.Properties.Settings.Default.DBPath = fname;
                            ElNotes.Properties.Settings.Default.Save();
                        }
                        else
                        {
                            ElNotes.Properties.Settings.Default.DBType = 0;
                            ElNotes.Properties.Settings.Default.DBPath = fname;
                            ElNotes.Properties.Settings.Default.Save();

                            DataServiceStubDB emptyDs = new DataServiceStubDB(); // создаем пустую базу данных
                            emptyDs.CreateDBFile();
                        }
                    }
                    else
                    {
                        ElNotes.Properties.Settings.Default.DBType = 0;
                        ElNotes.Properties.Settings.Default.DBPath = fname;
                        ElNotes.Properties.Settings.Default.Save();

                        DataServiceStubDB emptyDs = new DataServiceStubDB(); // создаем пустую базу данных
                        emptyDs.CreateDBFile();
                    }
                }
                
                IDataService ds;

                // DBType 0 selects DataServiceStubDB. Any other value selects NoteDataService.
                if (ElNotes.Properties.Settings.Default.DBType == 0)
                {
                    ds = new DataServiceStubDB();
                }
                else
                {
                    ds = new NoteDataService();
                }

                // If the chosen store fails its check, an autorun launch exits quietly with code
                // 0. An interactive launch asks for a database path. Cancelling or closing the
                // dialog shuts the app down, and accepting rebuilds ds from DBType as it stands
                // after the dialog.
                if (!ds.CheckDBData())
                {
                    if (e.Args.Length > 0 && e.Args[0] == "-autorun")
                    {
                        Environment.Exit(0);
                    }
                    DBFilePathWindow dlg = new DBFilePathWindow
                    {
                        Title = (Application.Current.Resources["LDict"] as MyLocalization).Dict["DBFilePathWindowTitle"]
                    };
                    dlg.textTB.Text = (Application.Current.Resources["LDict"] as MyLocalization).Dict["DBFilePathWindowText"];
                    bool? result = dlg.ShowDialog();
                    if (result == false || (result == null))
                    {
                        Application.Current.Shutdown(0);
                        return;
                    }
                    if (ElNotes.Properties.Settings.Default.DBType == 0)
                    {
                        ds = new DataServiceStubDB();
                    }
                    else
                    {
                        ds = new NoteDataService();
                    }
                }

                // Autorun builds the view model directly on this thread. An interactive start runs
                // the same construction through RunLongOperationWithProgressBar, wrapped in an
                // OperationResult, and only this path runs the update check at startup.
                if (e.Args.Length > 0 && e.Args[0] == "-autorun")
                {
                    this.MainWindow.DataContext = new ViewModel(new Model(ds));
                }
                else
                {
                    OperationResult opRes;
                    string mess = (Application.Current.Resources["LDict"] as MyLocalization).Dict["LodingDataMessageText"];
                    OperationDelegate func = delegate
                                             {
                                                 opRes = new OperationResult();
                                                 opRes.ResultMessage = "";
                                                 opRes.ReturnedObject = new ViewModel(new Model(ds));
                                                 return opRes;
                                             };

                    MainWindow.DataContext = Helpers.RunLongOperationWithProgressBar(mess, func, null) as ViewModel;
                    AutoUpdateCheck();
                }

                (MainWindow as MainWindow).SetDefaulffocus();
            }
            catch (Exception ex)
            {
                // Any exception from the setup above, including the serial check, the dialog or
                // loading the view model, is shown and ends the app with code 1.
                MessageBox.Show(ex.Message, "Application ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(1);
                return;
            }
            

            // Reached only when startup completed without returning early.
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Deletes the TempPath folder and everything in it. Any error, such as locked
                // files or a missing resource, is ignored so that exit continues.
                Directory.Delete(Application.Current.Resources["TempPath"] as string, true);
            }
            catch (Exception ex)
            {

            }
            base.OnExit(e);
        }

        /// <summary>
        /// On every activation this process's own startup arguments are passed to ApendArgs again,
        /// not the arguments of later launches, which arrive through SingleInstanceDelegate.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            MainWindow mainWin = (this.MainWindow as MainWindow);
            if (mainWin == null) return;
            mainWin.ApendArgs(Environment.GetCommandLineArgs());
           
        }

        /// <summary>
        /// Runs when another launch hands over its command line. The work is marshalled to the UI
        /// thread with Dispatcher.Invoke, passing true as x2 to mw.Activate. Arguments are read
        /// from index 1.
        /// </summary>
        private void SingleInstanceDelegate(object x, SingleInstanceApplication.InstanceCallbackEventArgs args)
        {
            if (args != null && Dispatcher != null)
            {
                Dispatcher.Invoke(new Action<bool>((x2) => 
                {
                    // "shutdown" as the second element closes the main window and ends the
                    // application.
                    if (args.CommandLineArgs.Length > 1 && args.CommandLineArgs[1] == "shutdown")
                    {
                        if (Application.Current.MainWindow != null)
                            Application.Current.MainWindow.Close();
                        Application.Current.Shutdown();
                        return;
                    }
                    MainWindow mw = (this.MainWindow as MainWindow);
                    if (mw == null) return;
                    NoteWindow newTxtWindow = Helpers.GetWindowRef("NoteWin") as NoteWindow;

                    // When neither the main window nor the note window is active, the launch only
                    // brings the app forward. It shows a collapsed main window, activates it and
                    // its owned windows, forwards the arguments and runs the update check. The
                    // "-t" and "-a" branches are reached only when one of those windows is already
                    // active.
                    if(!mw.IsActive && (newTxtWindow == null || !newTxtWindow.IsActive))
                    {
                        if (mw.Visibility == Visibility.Collapsed)
                            mw.Show();
                        mw.Activate(x2);
                        mw.ApendArgs(args.CommandLineArgs);
                        foreach(Window win2 in mw.OwnedWindows)
                            win2.Activate();
                        AutoUpdateCheck();
                        return;
                    }

                    string[] comLineParsed = args.CommandLineArgs;
                    // "-t" closes the settings and category windows if open, creates a text note
                    // only when no note window exists, then forwards the arguments and activates
                    // the owned windows.
                    if (comLineParsed.Length > 1 && (comLineParsed[1] == "-t"))
                    {
                        if(Helpers.GetWindowRef("SettWindow") !=null)
                            Helpers.GetWindowRef("SettWindow").Close();
                        if (Helpers.GetWindowRef("CatWindow") != null)
                            Helpers.GetWindowRef("CatWindow").Close();
                        if (newTxtWindow == null)
                        {
                            MyCommands.NewTextNoteCommand.Execute(null, mw);
                        }
                        mw.ApendArgs(args.CommandLineArgs);

                        foreach (Window win2 in mw.OwnedWindows)
                            win2.Activate();
                        return;
                    }

                    //запись голоса при старте
                    if (comLineParsed.Length > 1 && comLineParsed[1] == "-a")
                    {
                        // With a key argument after "-a" and an active note window, recording
                        // starts unless it is already running, and the key parsed from the third
                        // element becomes the HotKey. Otherwise this branch mirrors "-t" but opens
                        // an audio note.
                        if (comLineParsed.Length > 2 && newTxtWindow != null && newTxtWindow.IsActive)
                        {
                            NoteViewModel viewModel = (NoteViewModel)newTxtWindow.DataContext;
                            if (!viewModel.IsRecButtonPressed)
                            {
                                newTxtWindow.StartRecord();
                                viewModel.HotKey = Helpers.GetKey(comLineParsed[2]);
                            }
                            return;
                        }
                        if (Helpers.GetWindowRef("SettWindow") != null)
                            Helpers.GetWindowRef("SettWindow").Close();
                        if (Helpers.GetWindowRef("CatWindow") != null)
                            Helpers.GetWindowRef("CatWindow").Close();
                        if (newTxtWindow == null)
                        {
                            // Skip(1) drops only the first element, so {exe, "-a", "F9"} passes
                            // {"-a", "F9"} to the command.
                            MyCommands.NewAudioNoteCommand.Execute(comLineParsed.Skip(1).ToArray(), mw);
                        }
                        mw.ApendArgs(args.CommandLineArgs);

                        foreach (Window win2 in mw.OwnedWindows)
                            win2.Activate();
                        return;
                    }
                }), true);
            }
        }

        /// <summary>
        /// Starts the updater from the x86 common program files folder, passing the product name,
        /// the quoted assembly name, the version, a quoted switch string and "silent". A start
        /// failure, such as a missing updater, is ignored and the flag stays set.
        /// </summary>
        private void AutoUpdateCheck()
        {
            if (ElNotes.Properties.Settings.Default.AllowAutoUpdate && !wasAutoUpdateSp)
            {
                wasAutoUpdateSp = true;
                try
                {
                    var MainAppPath = Assembly.GetExecutingAssembly().Location;
                    var AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Bellenex Group", "ElUpdater", "ElUpdater.exe"),
                        Arguments = "ElNotes" + " " +

                        "\"" + Assembly.GetExecutingAssembly().GetName().Name + "\"" + " " +
                        AssemblyVersion + " " +
                        "\"" + "/silent" + " " +
                        "/FORCECLOSEAPPLICATIONS" + " " +
                         "/RESTARTAPPLICATIONS" + "\"" + " silent"

                    });
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// With no stored serial and an "SN" entry in the license list, the serial is registered
        /// together with the "ILM" value. With no "SN" entry, the activation tool is started with
        /// the executable path and process id, and the app shuts down. With a serial but a licensed
        /// state lacking "SN", the tool is started elevated with -getnewlicfile when a ping
        /// succeeds. The app then shuts down unless that start throws.
        /// </summary>
        protected void CheckSNInfo()
        {
            var prName = Assembly.GetExecutingAssembly().GetName().Name;
            var sn = ElConnectNet.ElConnect.GetSN_S(prName);

            // On a 64-bit system the x86 common files folder is used.
            Environment.SpecialFolder snVersionFolder = Environment.Is64BitOperatingSystem
                ? Environment.SpecialFolder.CommonProgramFilesX86
                : Environment.SpecialFolder.CommonProgramFiles;
            var fullPath = Path.Combine(
                Environment.GetFolderPath(snVersionFolder),
                "Bellenex Group",
                "Activation",
                "Activation.exe");

            if (String.IsNullOrEmpty(sn))
            {
                if (AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().ContainsKey("SN"))
                {
                    var snStr = (string)AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().GetByIndex(AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().IndexOfKey("SN"));
                    // IndexOf returns -1 when there is no '#', so Substring(0) keeps the whole
                    // string. For example, "A#B" yields "B".
                    var snStrSpl = snStr.Substring(snStr.IndexOf('#') + 1);
                    var ilmStr = (string)AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().GetByIndex(AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().IndexOfKey("ILM"));
                    ElConnectNet.ElConnect.Register_S(prName, snStrSpl, ilmStr);
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start(fullPath,
                            prName + " " + "EvaluationPeriodExpired" + " " + "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location +
                            "\"" + " " +
                            System.Diagnostics.Process.GetCurrentProcess().Id);
                    }
                    catch (Exception)
                    {

                        MessageBox.Show("Ooops...");
                    }
                    Application.Current.Shutdown(0);
                }
            }
            else
            {
                if (AVisS1Xang44XurT5KG.LicenseState.IsLicensed()
                    && !AVisS1Xang44XurT5KG.LicenseState.GetKeyValueList().ContainsKey("SN"))
                {
                    if (CanPingNetwork())
                    {
                        ProcessStartInfo psI = new ProcessStartInfo();
                        psI.Verb = "runas";
                        psI.Arguments = (string)Application.Current.Properties["ProductID"];
                        psI.Arguments = psI.Arguments + " " + "EvaluationPeriodExpired";
                        psI.Arguments = psI.Arguments + " " + "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\"" + " ";
                        psI.Arguments = psI.Arguments + " " + Process.GetCurrentProcess().Id;
                        psI.Arguments = psI.Arguments + " " + "-getnewlicfile";
                        psI.FileName = fullPath;
                        try
                        {
                            Process.Start(psI);
                        }
                        catch (Exception)
                        {
                            return;
                        }

                        Application.Current.Shutdown(0);
                    }
                }
            }
        }

        /// <summary>
        /// Only when the per-user AutoStart value is 1 is the Run entry rewritten, and only if it
        /// differs from the expected command. A value of 0 never removes an entry. A missing key
        /// makes the calls throw, and the error is swallowed, so nothing changes.
        /// </summary>
        private void ReadAutoRunElNotes()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Bellenex Group\ElNotes"))
                using (var rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    var autoStart = (int)key.GetValue("AutoStart", 0);
                    var autoStartPath = (string)rkApp.GetValue("ElNotes", "");
                    // Depends on the working directory set in OnStartup: a directory D yields
                    // "\"D\ElNotes.exe\" -autorun".
                    var normalValue = "\"" + Path.Combine(Environment.CurrentDirectory, "ElNotes.exe") + "\"" + " -autorun";
                    if (autoStart == 1 && autoStartPath != normalValue)
                    {
                        rkApp.SetValue("ElNotes", normalValue);
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Pings two public hosts in turn and returns true if either replied successfully. Both
        /// statuses start as TimedOut, so an exception on the first Send leaves both failing and
        /// returns false, while a success followed by an exception still returns true.
        /// </summary>
        private bool CanPingNetwork()
        {
            IPStatus status1 = IPStatus.TimedOut;
            IPStatus status2 = IPStatus.TimedOut;
            try
            {
                var ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply response = ping.Send("google.com");
                status1 = response.Status;

                response = ping.Send("yandex.ru");
                status2 = response.Status;
            }
            catch
            {

            }
            if (status1 != IPStatus.Success && status2 != IPStatus.Success)
                return false;
            return true;
        }
    }
}
