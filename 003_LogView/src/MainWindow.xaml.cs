/*
 * Runs the main window. The constructor hides the content grid and starts a 500 ms timer. The
 * Loaded handler restores the saved window bounds and shows the meter view. It then runs
 * LoadAllInstances on its own thread while a modal splash window follows the shared startProgress
 * counter. When the counter passes 100, the worker closes the splash and sets ShowMainGrid, which
 * the timer polls before it reveals the grid. Top-control events and the Help and About buttons
 * swap MainGrid's single child. State, location and size handlers save the bounds to settings and
 * keep static copies for other code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace LogView
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Init
        public MainWindow()
        {
            InitializeComponent();

            // When the stored version differs from the running assembly's version, the new one is
            // stored and the language is reapplied, so this runs once per version change.
            if (Properties.Settings.Default.ProgramVersion != GetCurrentProgramVersion)
            {
                Properties.Settings.Default.ProgramVersion = GetCurrentProgramVersion;
                Properties.Settings.Default.Save();

                string language = Properties.Settings.Default.Language;
                // Only a five-character culture name is reduced: for example "de-DE" keeps
                // characters 0 and 1 and becomes "De" before it is passed on.
                if (language.Length == 5)
                {
                    language = language.Substring(0, 1).ToUpper() + language.Substring(1, 1).ToLower();
                    Common.clsChangeLanguage.UpdateLanguage(language);
                }
            }
            
            LocalizeMe();

            // Content stays hidden until startupTimer_Tick sees ShowMainGrid, which the splash
            // worker sets.
            MainGrid.Visibility = Visibility.Hidden;
            startupTimer.Interval = 500;
            startupTimer.Tick += new EventHandler(startupTimer_Tick);
            startupTimer.Start();
            // The wait cursor is reset to Arrow in Grid_Loaded once the splash has closed.
            Cursor = Cursors.Wait;

            SetAddRemoveProgramsIcon();

            // Formatting on this thread follows the stored culture name.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Language);
        }

        public static string GetCurrentProgramVersion
        {
            get
            {
                // Returned unchanged if reading the assembly version throws.
                string retVal = "not available";

                try
                {
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                    retVal = a.GetName().Version.ToString();
                }
                catch 
                { 
                }

                return retVal;
            }
        }

        //------------------------------------------------
        void startupTimer_Tick(object sender, EventArgs e)
        {
            // Polled every 500 ms; the timer stops the first time the flag is true, so the grid is
            // revealed only once.
            if (ShowMainGrid)
            {
                startupTimer.Stop();
                MainGrid.Visibility = Visibility.Visible;
            }
        }

        //------------------------------------------------
        public static bool ShowMainGrid = false;
        /// <summary>
        /// A WinForms timer, so Tick is raised through the UI thread's message loop.
        /// </summary>
        System.Windows.Forms.Timer startupTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The Settings view is built eagerly and reused; About and Help are created on first use.
        /// </summary>
        Common.FrmSettings ucFrmSettings = new Common.FrmSettings();
        Common.FrmAboutBox ucFrmAboutBox = null;
        Common.FrmHelp ucFrmHelp = null;

        UCTopControl ucTopControl = new UCTopControl();

        //------------------------------------------------
        public void LocalizeMe()
        {
            btnHelp.Content = "  " + Common.Language.Language.Default.Help + "  ";
            btnAbout.Content = "  " + Common.Language.Language.Default.About + "  ";
        }
        #endregion

        #region Handlers
        //------------------------------------------------
        bool isLoaded = false;
        /// <summary>
        /// Runs on every Loaded event. Child setup and the bounds restore repeat each time, while
        /// isLoaded limits the rest to the first time.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            #region catch
            try
            {
#endregion
            // load UC top control
            TopGrid.Children.Clear();
            TopGrid.Children.Add(ucTopControl);
            ucTopControl.btnSetttings_ClickEvent += new UCTopControl.dClickEvent(btnSetttings_ClickEvent);
            ucTopControl.btnMeter_ClickEvent += new UCTopControl.dClickEvent(btnMeter_ClickEvent);
            // Shows the meter view at start; this direct call does not highlight either top
            // button.
            btnMeter_ClickEvent();

            double height = Properties.Settings.Default.WindowHeight;
            double left = Properties.Settings.Default.WindowLeft;
            bool maximized = Properties.Settings.Default.WindowMaximized;
            double top = Properties.Settings.Default.WindowTop;
            double width = Properties.Settings.Default.WindowWidth;

            // Manual lets the saved Left and Top take effect instead of a computed start position.
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            Left = left;
            Height = height;
            Width = width;
            Top = top;
            
            if (maximized)
                WindowState = System.Windows.WindowState.Maximized;
            else
                WindowState = System.Windows.WindowState.Normal;
            if (!isLoaded)
            {
                // Set before the calls below so the location and size handlers store the restored
                // bounds; while it was false they ignored changes, including those from the
                // assignments above.
                isLoaded = true;
                // first data initialization
                MainWindow1_LocationChanged(null, null);
                MainWindow1_SizeChanged(null, null);
                Window_StateChanged(null, null);

                #region background threads
                // LoadAllInstances runs off the UI thread in an STA apartment and raises
                // startProgress as it goes.
                Thread startThread = new Thread(new ThreadStart(() =>
                {
                    LoadAllInstances();
                }));
                startThread.SetApartmentState(ApartmentState.STA);
                startThread.Start();

                // start real background worker
                StartBackgroundWorker();

                // Reached only after StartBackgroundWorker returns, which happens when the modal
                // splash is closed.
                Cursor = Cursors.Arrow;
                #endregion

                // These run only after the splash has closed.
                Common.FrmComPort.FixCOMPorts();
                InstallMidenoUsbDriver(false);
                CopyListAndLabelFiles();
            }

            #region Catch
            /*** the section above might throw an exception if the window settings has been corrupted ***/
            }
            catch (Exception ex)
            {
                // Any exception in the setup above is shown to the user, and then the program
                // restarts.
                Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(Common.Language.Language.Default.Error + ":\r\n" + ex.Message);
                frmMessageBox.ShowDialog();
                // restart
                Restart();
            }
            #endregion
        }

        //------------------------------------------------
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove only works while the left mouse button is pressed, so this suits a
            // mouse-down handler.
            DragMove();
        }

        //------------------------------------------------
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        //------------------------------------------------
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; Window_StateChanged then swaps which of
            // btnMaximize and btnWindow is visible.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
        }

        //------------------------------------------------
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        //------------------------------------------------
        private void btnWindow_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as btnMaximize_Click, for the button that is shown while the window is
            // maximized.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
        }

        //------------------------------------------------
        void btnMeter_ClickEvent()
        {
            MainGrid.Children.Clear();
            // The meter view comes from FrmMeter.Instance() rather than from a field of this
            // window.
            MainGrid.Children.Add(Common.FrmMeter.Instance());
        }

        //------------------------------------------------
        void btnSetttings_ClickEvent()
        {
            MainGrid.Children.Clear();
            MainGrid.Children.Add(ucFrmSettings);
        }

        //------------------------------------------------
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Created once and reused on later clicks.
            if (ucFrmHelp == null)
                ucFrmHelp = new Common.FrmHelp();
            MainGrid.Children.Clear();
            MainGrid.Children.Add(ucFrmHelp);
            // Neither top button matches Help, so both are un-highlighted; after that, a click on
            // either one raises its event again.
            ucTopControl.ClearButtons();
        }

        //------------------------------------------------
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            if (ucFrmAboutBox == null)
                ucFrmAboutBox = new Common.FrmAboutBox();
            MainGrid.Children.Clear();
            MainGrid.Children.Add(ucFrmAboutBox);
            ucTopControl.ClearButtons();
        }

        //------------------------------------------------
        void LoadAllInstances()
        {
            // 21
            MC21.clsMain.Instance();
            // Each completed instance advances the counter that the splash worker reads.
            startProgress += 16;

            // 302
            MC302.clsMain.Instance();
            startProgress += 16;

            // 402
            MC402.clsMain.Instance();
            startProgress += 16;

            // 601
            MC601.clsMain.Instance();
            startProgress += 16;

            // 602
            MC602.clsMain.Instance();
            startProgress += 16;

            // 801
            MC801.clsMain.Instance();
            // Worked total: 1 at start, plus 16 five times, plus 20, gives 101. That is past the
            // 100 the worker loop waits for, so the splash closes after the last instance.
            startProgress += 20;
        }

        /// <summary>
        /// Acts only on the first run of a network-deployed (ClickOnce) install. It finds the
        /// per-user Uninstall entry whose DisplayName matches case-insensitively, points its
        /// DisplayIcon at the shipped icon, and stops at the first match. Any failure, including a
        /// missing registry key, is swallowed.
        /// </summary>
        static void SetAddRemoveProgramsIcon()
        {
            try
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    if (System.Deployment.Application.ApplicationDeployment.CurrentDeployment.IsFirstRun)
                    {
                        string iconDesFileName = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, @"Templates\Images\App.ico");
                        // Without the icon file there is nothing to register.
                        if (!System.IO.File.Exists(iconDesFileName)) return;
                        Microsoft.Win32.RegistryKey parent = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

                        string[] nameList = parent.GetSubKeyNames();

                        for (int i = 0; i < nameList.Length; i++)
                        {
                            // Opened writable so that DisplayIcon can be set.
                            Microsoft.Win32.RegistryKey tmp = parent.OpenSubKey(nameList[i], true);
                            if (tmp.GetValue("DisplayName") != null && tmp.GetValue("DisplayName").ToString().ToLower() == "LogView PRIVITIA".ToLower())
                            {
                                tmp.SetValue("DisplayIcon", iconDesFileName);
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        //------------------------------------------------
        private void InstallMidenoUsbDriver(bool forceInstallation)
        {
            // ShowDialog returns a nullable bool, so only an explicit true answer matches.
            bool result = true;

            try
            {
                string path = System.Windows.Forms.Application.StartupPath + @"\UsbDriver";

                // force installation
                if (System.IO.File.Exists(path + @"\MidenoUSB.exe") && (forceInstallation || Properties.Settings.Default.FirstRun))
                {
                    // The prompt appears when the installer exists and either forceInstallation is
                    // set or this is the first run.
                    Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(Common.Language.Language.Default.DoYouWantToInstallMidenoUsbDriver, "LogView PRIVITIA", MessageBoxButton.YesNo);
                    if (frmMessageBox.ShowDialog() == result)
                    {
                        // The window is hidden while the installer runs and this thread blocks in
                        // WaitForExit.
                        Visibility = System.Windows.Visibility.Hidden;
                            System.Diagnostics.Process process = System.Diagnostics.Process.Start(path + @"\MidenoUSB.exe");
                            process.WaitForExit();
                        Visibility = System.Windows.Visibility.Visible;
                        BringIntoView();
                    }
                }
                // Cleared whether the answer was yes or no, so the prompt is not repeated; if an
                // exception occurs above, the flag stays set and the prompt comes back on the next
                // start.
                Properties.Settings.Default.FirstRun = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(Common.Language.Language.Default.ProgramErrorIn +
                   " FrmMain.InstallCOMPortDriver:\n" + ex.Message, "LogView PRIVITIA");
                frmMessageBox.ShowDialog();
            }
        }

        //------------------------------------------------
        private void CopyListAndLabelFiles()
        {
            try
            {
                // get the startup folders
                string targetPath = System.Windows.Forms.Application.StartupPath;
                // Source files sit in a ListAndLabel subfolder of the startup folder.
                string sourcePath = System.Windows.Forms.Application.StartupPath + @"\ListAndLabel";

                if (System.IO.Directory.Exists(sourcePath))
                {
                    // get all list and label DLLs
                    string[] llDLLs = System.IO.Directory.GetFiles(sourcePath);
                    foreach (string llDLL in llDLLs)
                    {
                        // Renaming example: "x.dllx" becomes "x.dll", while names without ".dllx"
                        // keep their name.
                        string targetFile = targetPath + @"\" + System.IO.Path.GetFileName(llDLL).Replace(".dllx", ".dll");

                        // if file does not exist, copy it
                        if (!System.IO.File.Exists(targetFile))
                        {
                            // Existing targets are never overwritten, so a file already in the
                            // startup folder is kept.
                            System.IO.File.Copy(llDLL, targetFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(Common.Language.Language.Default.ProgramErrorIn +
                   " FrmMain.CopyListAndLabelFiles:\n" + ex.Message, "LogView PRIVITIA");
                frmMessageBox.ShowDialog();
            }
        }

        //------------------------------------------------
        public delegate void UpdateProgressDelegate(int percentage);
        /// <summary>
        /// Shared between the loader thread, which adds to it, and the worker loop, which reads it.
        /// </summary>
        private static int startProgress = 1;

        /// <summary>
        /// Write-only; values outside 0 to 100 are ignored.
        /// </summary>
        public static int StartProgress
        {
            set
            {
                if ((0 <= value) && (value <= 100))
                {
                    startProgress = value;
                }
            }
        }

        //------------------------------------------------
        BackgroundWorker worker;
        Common.FrmSplash pd;

        //------------------------------------------------
        private void StartBackgroundWorker()
        {
            // The splash stays collapsed until ShowDialog below shows it.
            pd = new Common.FrmSplash();
            pd.Owner = this;
            pd.Visibility = Visibility.Collapsed;
            // Captured so the worker thread can post updates to the splash through its dispatcher
            // instead of touching pd directly.
            System.Windows.Threading.Dispatcher pdDispatcher = pd.Dispatcher;

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(delegate(object s, DoWorkEventArgs args)
            {
                // Every 100 ms the worker posts the current value to the splash; the loop ends
                // when the counter reaches 100 or when cancellation is requested.
                while (startProgress < 100)
                {
                    if (worker.CancellationPending == true)
                    {
                        args.Cancel = true;
                        return;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        UpdateProgressDelegate updProgress =
                            new UpdateProgressDelegate(UpdateProgressText);
                        pdDispatcher.BeginInvoke(updProgress, startProgress);
                    }
                }
            });
            // Runs once DoWork returns. Closing pd ends the ShowDialog below, and ShowMainGrid
            // lets startupTimer_Tick reveal the grid.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs args)
            {
                // close splash window
                pd.Close();
                ShowMainGrid = true;
            });
            worker.RunWorkerAsync();
            // Blocks here in a nested message loop, so Grid_Loaded resumes only after the splash
            // closes.
            pd.ShowDialog();
        }

        //------------------------------------------------
        public void UpdateProgressText(int percentage)
        {
            // Called through the splash dispatcher with the value read by the worker.
            pd.StartUpProgressValue = percentage;
        }

        //------------------------------------------------
        static System.Windows.Forms.Timer shutDownTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Asks WinForms to start a new instance, then shuts this one down from a 100 ms timer;
        /// each step swallows its own errors.
        /// </summary>
        public static void Restart()
        {
            try{System.Windows.Forms.Application.Restart();} catch { }
            try{StartShutDownTimer();} catch { }
        }

        //------------------------------------------------
        static void StartShutDownTimer()
        {
            try
            {
                if (shutDownTimer != null)
                {
                    shutDownTimer.Interval = 100;
                    shutDownTimer.Tick += new EventHandler(shutDownTimer_Tick);
                    shutDownTimer.Start();
                }
            }
            catch { }
        }

        //------------------------------------------------
        static void shutDownTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer so it acts once, then shuts down both the WPF application and the
            // WinForms message loop, each inside its own try.
            try
            {
                if (shutDownTimer != null)
                {
                    shutDownTimer.Stop();
                }
                System.Windows.Application.Current.Shutdown();
            }
            catch { }
            try
            {
                if (shutDownTimer != null)
                {
                    shutDownTimer.Stop();
                }
                System.Windows.Forms.Application.Exit();
            }
            catch { }
        }
        #endregion

        //------------------------------------------------
        void MainWindow1_KeyDown(object sender, KeyEventArgs e)
        {
            // Left unhandled so the key still reaches other controls.
            e.Handled = false;
            try
            {
                // The key name is turned into a char: Convert.ToChar accepts only one-character
                // strings, so "A" is passed on, while "D1" or "Enter" throws and is skipped.
                Common.clsSecurityCheck.KeyPress(Convert.ToChar(Convert.ToString(e.Key)));
            }
            catch { }
        }

        /// <summary>
        /// The static copies follow every move once the window is loaded, but settings are saved
        /// only outside the maximized state, so the normal-state bounds survive maximizing.
        /// </summary>
        void MainWindow1_LocationChanged(object sender, EventArgs e)
        {
            if (isLoaded)
            {
                windowLeft = Left;
                windowTop = Top;
                if (WindowState != System.Windows.WindowState.Maximized)
                {
                    Properties.Settings.Default.WindowLeft = Left;
                    Properties.Settings.Default.WindowTop = Top;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Same rule as for location: static size always, saved size only when not maximized.
        /// </summary>
        void MainWindow1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (isLoaded)
            {
                windowHeight = Height;
                windowWidth = Width;
                if (WindowState != System.Windows.WindowState.Maximized)
                {
                    Properties.Settings.Default.WindowHeight = Height;
                    Properties.Settings.Default.WindowWidth = Width;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// When maximized, the static left and top become the screen position of the window's
        /// client origin, while settings keep the last normal bounds.
        /// </summary>
        void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                windowLeft = PointToScreen(new System.Windows.Point(0,0)).X;
                windowTop = PointToScreen(new System.Windows.Point(0, 0)).Y;
                btnWindow.Visibility = System.Windows.Visibility.Visible;
                btnMaximize.Visibility = System.Windows.Visibility.Collapsed;
                Properties.Settings.Default.WindowMaximized = true;
            }
            else
            {
                btnWindow.Visibility = System.Windows.Visibility.Collapsed;
                btnMaximize.Visibility = System.Windows.Visibility.Visible;
                Properties.Settings.Default.WindowMaximized = false;
            }
            Properties.Settings.Default.Save();
        }

        //------------------------------------------------
        static double windowHeight = Properties.Settings.Default.WindowHeight;
        /// <summary>
        /// Static copies start from settings when the class loads and are then updated by the
        /// handlers above.
        /// </summary>
        static double windowWidth = Properties.Settings.Default.WindowWidth;
        static double windowLeft = Properties.Settings.Default.WindowLeft;
        static double windowTop = Properties.Settings.Default.WindowTop;
        /// <summary>
        /// Read-only access for code outside this window.
        /// </summary>
        public static double WindowHeight { get { return windowHeight; } }
        public static double WindowWidth { get { return windowWidth; } }
        public static double WindowLeft { get { return windowLeft; } }
        public static double WindowTop { get { return windowTop; } }
    }
}
