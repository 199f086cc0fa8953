/*
 * Drives the application's main window: on load it sets the demo flag from two license checks,
 * builds a tray icon menu, fills in default folder settings, may start a server, opens a starting
 * template and starts two dispatcher timers. The template to open comes from the first
 * command-line argument, or from the saved default template when there are no arguments; "/W" or
 * "-W" opens a setup wizard instead. PrepareDefaultFolders must run before ConvertTemplateFolder,
 * because the conversion builds paths from the TemplatesFolder setting it fills in. The tray menu
 * items share their checked state with the window: "Always on Top" is also read when an opened
 * file dialog closes. GetNextID hands out control IDs from a single running maximum that persists
 * across windows and calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using System.Reflection;
using Awesomium.Windows.Controls;
using Awesomium.Core;
using RalteVia;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using VelviTecPro.Properties;
using System.Media;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ComponentModel;
using VelviTecPro.Dialogs;
using RalteVia.DataSources;
using System.Management;
using RalteVia.Dialogs;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        #region Variables

        /// <summary>
        /// Win32 SetWindowPos flag that shows the window as part of the move or resize.
        /// </summary>
        private const int SWP_SHOWWINDOW = 0x0040;
        public List<QTPProgram> Programs { get; set; }


        #region Trayicon Menus
        /// <summary>
        /// Tray icon and its menu items are created in DrawNotifyMenu; the two checkable items are
        /// kept as fields so their state can be read later.
        /// </summary>
        private Forms.NotifyIcon QTPTrayNotify;
        private Forms.ContextMenuStrip ctxTrayMenu;
        private Forms.ToolStripMenuItem mnuExit;
        private Forms.ToolStripMenuItem mnuAlwaysOnTop;
        private Forms.ToolStripMenuItem mnuShowInTaskBar;
        #endregion

        private DateTime DemoExpiration = Convert.ToDateTime("6/1/2016");

        /// <summary>
        /// Highest control Id seen so far by UpdateCurrentMaxID. It is never reset or lowered, so
        /// it is shared by every window this instance asks about.
        /// </summary>
        int CurrentMaxID = 0;
        bool TickError = false;

        private int NextWindowID = 2;


        private List<TcpClient> Clients;
        private TcpListener tcpListener;
        private Thread listenThread;

        private int BufferSize = 2048;

        bool MyisMouseDown = false;
        double MyPressedScale = 0.95; // Default Value for touch animation
        double MyAnimationDuration = 250;

        DateTime velviTecProOpenDate;
        public bool isDemo = false;

        string StartupFolder;

        private ActiveProgram thisActiveProgram;

        List<WebControl> ABrowsers;





        DispatcherTimer Timer_DateTime;
        DispatcherTimer Timer_FastTimer;
        List<QTPControl> DateTimeControls;

        List<FolderDataSource> FolderDataSources;

        List<CSVDataSource> CSVDataSources;
        List<KSDataPort> KSDataPortDataSources;
        List<KSCustomerDisplay> KSCustomerDisplayDataSources;

        List<ScaleSerialDataSource> ScaleSerialDataSources;
        List<KeystrokeScaleOut> KeystrokeScaleOutDataSources;

        List<PokerClockDataSource> PokerClockDataSources;
        List<CalculationDataSource> CalculationDataSources;


        List<DispatcherTimer> DispatcherTimers;

        List<QTPTimer> QTPTimers;

        List<QTPMacroDef> QTPIdleMacros;
        DateTime LastIdle;
        DateTime LastImageReset;

        private bool renderingOptionsApplied;

        private Socket m_mainSocket;
        /// <summary>
        /// ArrayList.Synchronized returns a wrapper that takes a lock on each member call, so the
        /// list can be touched from socket callback threads.
        /// </summary>
        ArrayList m_workerSocketList = ArrayList.Synchronized(new ArrayList());
        private int m_clientCount;
        private IAsyncResult m_result;
        public AsyncCallback m_pfnCallBack;
        public Socket m_clientSocket;
        public AsyncCallback pfnWorkerCallBack;

        private byte[] m_dataBuffer = new byte[10];
        private int maxMessageSize = 10000;

        private bool readingData;
        private byte[] lengthBuffer;
        private byte[] dataBuffer;
        private int bytesReceived;

        #endregion



        #region PInvoke Methods
        /// <summary>
        /// Win32 call that shows, hides, minimizes or restores a window by handle; nCmdShow picks
        /// the action.
        /// </summary>
        [DllImport("user32", EntryPoint = "ShowWindow", CharSet = CharSet.Auto)]
        public static extern Int32 ShowWindow(IntPtr hwnd, Int32 nCmdShow);

        /// <summary>
        /// Win32 call that asks to bring the given window to the foreground; it returns false when
        /// the request is refused.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Win32 call that moves, resizes and changes the z-order of a window in one step; wFlags
        /// takes values such as SWP_SHOWWINDOW.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowPos(
                IntPtr hWnd,                // Window handle
                int hWndInsertAfter,        // Placement-order handle
            int x,                      // Horizontal position
            int Y,                      // Vertical position
            int cx,                     // Width
            int cy,                     // Height
            int wFlags);

        #endregion

        #region public Methods
        /// <summary>
        /// Win32 call that destroys a native window handle directly rather than through WPF.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyWindow(IntPtr hWnd);
        #endregion

        #region Window Interop


        /// <summary>
        /// Returns the handle of the window that currently has the user's focus.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();

        #endregion

        #region Idle detection

        /// <summary>
        /// Win32 call that fills the struct with the tick count of the last keyboard or mouse
        /// input; the struct's size field must be set before the call.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);



        #endregion


        #region Menu Blink


        #endregion

        #region Constructor

        /// <summary>
        /// Works out the folder of the running executable, so default folder paths do not depend on
        /// the current working directory.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            /* To define relative Paths */
            StartupFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        }
        #endregion


        /// <summary>
        /// Runs the startup sequence once the window has loaded; the order of the steps matters, as
        /// noted on each one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            velviTecProOpenDate = DateTime.Now;
            string[] arguments = App.mArgs;
           
            string starttemplate = string.Empty;

            // Only the first command-line argument is used; any others are ignored.
            if (arguments != null)
            {
                starttemplate = arguments[0].ToString();

            }

            // See if this run is in the wizard mode
            bool wizardmode = starttemplate.ToUpper() == "/W" || starttemplate.ToUpper() == "-W";

            QTPBorderFunctions QTPFunc = new QTPBorderFunctions();

            // Demo mode means neither the PRO nor the LE license is valid; either one alone clears
            // the flag.
            isDemo = !QTPFunc.isValid(string.Empty, LicenseType.PRO) && !QTPFunc.isValid(string.Empty, LicenseType.LE);
           
            // ********************************************************************
            // Check for valid PRO or LE License
            if (!wizardmode && !QTPFunc.isValid(string.Empty, LicenseType.PRO) && !QTPFunc.isValid(string.Empty, LicenseType.LE ))
            {

                RalteVia.Dialogs.dlgRegisterVelviTecPro dlgReg = new RalteVia.Dialogs.dlgRegisterVelviTecPro();
                dlgReg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlgReg.Owner  = this;
                bool? drValue = dlgReg.ShowDialog();

                // Only a confirmed dialog rechecks the licenses; cancelling or closing it leaves
                // the demo flag as first computed.
                if (drValue != null && drValue == true)
                {
                    isDemo = !QTPFunc.isValid(string.Empty, LicenseType.PRO) && !QTPFunc.isValid(string.Empty, LicenseType.LE);
                }
            }

            // The tray menu is built first, so mnuAlwaysOnTop exists before any handler or opened
            // template reads it.
            DrawNotifyMenu();
            // Folder settings must be filled in before ConvertTemplateFolder runs below, since it
            // builds paths from TemplatesFolder.
            PrepareDefaultFolders();

            if (Settings.Default.AutoStartServer)
                StartServer();


            // With an argument, it is either the wizard switch or taken as a template path;
            // without one, the saved default template is opened if one is set.
            if (arguments != null)
            {
                if (wizardmode == true)
                {
                    SetupWizardDialog dlg = new SetupWizardDialog();
                    dlg.Owner = this;
                    dlg.ShowDialog();
                }
                else
                {
                    ShowDefaultTemplateView(starttemplate, null);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Settings.Default.DefaultTemplate))
                {
                    // Saved defaults may start with "\Templates", which is mapped onto the current
                    // templates folder setting.
                    string defaultURI = ConvertTemplateFolder(Settings.Default.DefaultTemplate);
                    ShowDefaultTemplateView(defaultURI, null);
                }
            }
            // Both timers start only after the starting template or wizard has been handled.
            StartDateTimeTimer();

            StartFastTimer();
          

        }

        /// <summary>
        /// Ticks once a second into Timer_DateTime_Tick. LastIdle starts at now, so any idle time
        /// is measured from startup.
        /// </summary>
        private void StartDateTimeTimer()
        {
            Timer_DateTime = new DispatcherTimer();

            Timer_DateTime.Start();
            Timer_DateTime.Tick += new EventHandler(Timer_DateTime_Tick);
            Timer_DateTime.Interval = new TimeSpan(0, 0, 1);
            LastIdle = DateTime.Now;
        }

        /// <summary>
        /// Ticks every 300 ms into Timer_FastTimer_Tick, for polling that needs to run more often
        /// than the one-second timer.
        /// </summary>
        private void StartFastTimer()
        {
            Timer_FastTimer = new DispatcherTimer();

            Timer_FastTimer.Start();
            Timer_FastTimer.Tick += new EventHandler(Timer_FastTimer_Tick);
            Timer_FastTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

        }

        /// <summary>
        /// On each tick it updates every customer display source, then refreshes only those scale
        /// sources whose Parameters4 is "true" in any letter case. Null or empty lists are skipped.
        /// </summary>
        private void Timer_FastTimer_Tick(object sender, EventArgs e)
        {

            if (KSCustomerDisplayDataSources != null && KSCustomerDisplayDataSources.Count > 0)
            {
                foreach (KSCustomerDisplay datasource in KSCustomerDisplayDataSources)
                {
                    datasource.UpdateCustomerDisplay();
                }
            }

            if (ScaleSerialDataSources != null && ScaleSerialDataSources.Count > 0)
            {
                foreach (ScaleSerialDataSource datasource in ScaleSerialDataSources)
                {

                    if (datasource.Parameters4 != null && datasource.Parameters4.ToUpper() == "TRUE")
                    {
                        datasource.RefreshScale();
                    }
                }
            }

            // Runs on every tick whether or not any data sources exist.
            SetCapsLock();

        }

        /// <summary>
        /// Returns one more than the highest control Id found so far, after scanning the named
        /// window's controls. Example: if the window holds Ids 3 and 5 and a child with Id 7, it
        /// returns 8. If a later window's highest Id is 4, it still returns 8, because CurrentMaxID
        /// only grows. If the window or its template is not found, it returns the previous maximum
        /// plus one; the first call with no match returns 1.
        /// </summary>
        public int GetNextID(string WindowID)
        {
            QTPWindow currentWindow = FindQTPWindowByTag(WindowID);
            if (currentWindow != null)
            {
                if (currentWindow.QTPTemplate != null)
                {
                    if (currentWindow.QTPTemplate.QTPControls != null)
                    {
                        UpdateCurrentMaxID(currentWindow.QTPTemplate.QTPControls);
                    }
                }
            }
            return (CurrentMaxID + 1);
        }

        /// <summary>
        /// Walks the control tree depth first, raising CurrentMaxID whenever a control or any
        /// nested child has a larger Id.
        /// </summary>
        private void UpdateCurrentMaxID(List<QTPControl> thisList)
        {
            foreach (QTPControl thisQTPControl in thisList)
            {
                if (thisQTPControl.Id > CurrentMaxID)
                {
                    CurrentMaxID = thisQTPControl.Id;
                }
                if (thisQTPControl.QTChildren != null && thisQTPControl.QTChildren.Count > 0)
                {
                    // Recurive now
                    UpdateCurrentMaxID(thisQTPControl.QTChildren);
                }
            }
        }

        /// <summary>
        /// Carries user settings over after an upgrade, then fills each empty folder setting with a
        /// subfolder of StartupFolder. Each value is saved before its directory is created, so a
        /// failed create still keeps the path. A configured path that is not empty is never created
        /// here, even if it does not exist.
        /// </summary>
        private void PrepareDefaultFolders()
        {
            // Settings.Upgrade copies values from the previous version's user settings. The flag
            // is then cleared and saved, so the copy happens only once.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }


            if (Settings.Default.MediaFolder == null || Settings.Default.MediaFolder == "")
            {
                Settings.Default.MediaFolder = StartupFolder + @"\Media";
                Settings.Default.Save();


                if (Settings.Default.MediaFolder != null && Settings.Default.MediaFolder != "")
                {
                    if (!System.IO.Directory.Exists(Settings.Default.MediaFolder))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(Settings.Default.MediaFolder);
                        }
                        catch (Exception ex)
                        {
                            // A failed create only shows a message; startup goes on with the
                            // folder missing.
                            MessageBox.Show("Error Creating Default Media Folder" + ex.Message);
                        }
                    }
                }

            }

            if (Settings.Default.TemplatesFolder == null || Settings.Default.TemplatesFolder == "")
            {
                Settings.Default.TemplatesFolder = StartupFolder + @"\Templates";
                Settings.Default.Save();

                if (Settings.Default.TemplatesFolder != null && Settings.Default.TemplatesFolder != "")
                {
                    if (!System.IO.Directory.Exists(Settings.Default.TemplatesFolder))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(Settings.Default.TemplatesFolder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error Creating Default Templates Folder" + ex.Message);
                        }
                    }
                }
            }

            if (Settings.Default.ProgramsFolder == null || Settings.Default.ProgramsFolder == "")
            {
                Settings.Default.ProgramsFolder = StartupFolder + @"\Programs";
                Settings.Default.Save();


                if (Settings.Default.ProgramsFolder != null && Settings.Default.ProgramsFolder != "")
                {
                    if (!System.IO.Directory.Exists(Settings.Default.ProgramsFolder))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(Settings.Default.ProgramsFolder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error Creating Default Programs Folder" + ex.Message);
                        }
                    }
                }
            }

            // Only the path is defaulted; whether the sound file exists is not checked here.
            if (Settings.Default.ClickSound == null || Settings.Default.ClickSound == "")
            {
                Settings.Default.ClickSound = StartupFolder + @"\Sounds\Click.wav";
                Settings.Default.Save();
            }

        }

        #region VelviTec System Tray Notification Helper Methods
        /// <summary>
        /// Builds the tray icon and its context menu. Items appear in the order they are added:
        /// Always on Top, Show in Taskbar, separator, Open Template, separator, Start Server, Stop
        /// Server, separator, Properties, About and Exit.
        /// </summary>
        private void DrawNotifyMenu()
        {
            QTPTrayNotify = new Forms.NotifyIcon();
            QTPTrayNotify.DoubleClick += new EventHandler(QTPTrayNotify_DoubleClick);

            // The icon is read from an embedded resource through a pack URI, not from a file on
            // disk.
            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/VelviTecPro;component/Icons/VelviTecPro.ico")).Stream;

            QTPTrayNotify.Icon = new Drawing.Icon(iconStream);
            QTPTrayNotify.Visible = true;

            ctxTrayMenu = new Forms.ContextMenuStrip();
            iconStream.Close();
            iconStream.Dispose();

            // 1
            mnuAlwaysOnTop = new Forms.ToolStripMenuItem();
            // Starts checked; mnuOpen_Click later restores Topmost from this check state.
            mnuAlwaysOnTop.Checked = true;
            mnuAlwaysOnTop.Text = "Always on Top";
            mnuAlwaysOnTop.ToolTipText = "Always on Top";
            mnuAlwaysOnTop.Click += new EventHandler(mnuAlwaysOnTop_Click);
            ctxTrayMenu.Items.Add(mnuAlwaysOnTop);

            // 2
            mnuShowInTaskBar = new Forms.ToolStripMenuItem();
            mnuShowInTaskBar.Checked = false;
            mnuShowInTaskBar.Text = "Show in Taskbar";
            mnuShowInTaskBar.ToolTipText = "Show Templates in Taskbar";
            mnuShowInTaskBar.Click += new EventHandler(mnuShowInTaskBar_Click);
            ctxTrayMenu.Items.Add(mnuShowInTaskBar);

            // 3 - Separator
            Forms.ToolStripSeparator tsSep = new Forms.ToolStripSeparator();
            ctxTrayMenu.Items.Add(tsSep);

            // 4
            Forms.ToolStripMenuItem mnuOpen = new Forms.ToolStripMenuItem();
            mnuOpen.Text = "Open Template";
            mnuOpen.ToolTipText = "Open a new Primary Template";
            mnuOpen.Click += new EventHandler(mnuOpen_Click);
            mnuOpen.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/VelviTecPro;component/Icons/Open32x32.png")).Stream);
            ctxTrayMenu.Items.Add(mnuOpen);

           
            Forms.ToolStripSeparator tsSep3 = new Forms.ToolStripSeparator();

            // 3 - Separator
            ctxTrayMenu.Items.Add(tsSep3);

            // 4
            Forms.ToolStripMenuItem mnuStartServer = new Forms.ToolStripMenuItem();
            mnuStartServer.Text = "Start Server";
            mnuStartServer.ToolTipText = "Start Accepting Connections";
            mnuStartServer.Click += new EventHandler(mnuStartServer_Click);
            ctxTrayMenu.Items.Add(mnuStartServer);

            // 5
            Forms.ToolStripMenuItem mnuStopServer = new Forms.ToolStripMenuItem();
            mnuStopServer.Text = "Stop Server";
            mnuStopServer.ToolTipText = "Stop Accepting Connections";
            mnuStopServer.Click += new EventHandler(mnuStopServer_Click);
            ctxTrayMenu.Items.Add(mnuStopServer);

            // 7 - Separator
            Forms.ToolStripSeparator tsSep2 = new Forms.ToolStripSeparator();
            ctxTrayMenu.Items.Add(tsSep2);

            // 12
            Forms.ToolStripMenuItem mnuProperties = new Forms.ToolStripMenuItem();
            mnuProperties.Text = "Properties";
            mnuProperties.ToolTipText = "Properties";
            mnuProperties.Click += new EventHandler(mnuProperties_Click);
            mnuProperties.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/VelviTecPro;component/Icons/TemplateProperties32x32.png")).Stream);
            ctxTrayMenu.Items.Add(mnuProperties);

            // 13
            Forms.ToolStripMenuItem mnuAbout = new Forms.ToolStripMenuItem();
            mnuAbout.Text = "About";
            mnuAbout.ToolTipText = "About";
            mnuAbout.Click += new EventHandler(mnuAbout_Click);
            ctxTrayMenu.Items.Add(mnuAbout);

            // 16
            mnuExit = new Forms.ToolStripMenuItem();
            mnuExit.Text = "Exit";
            mnuExit.ToolTipText = "Exit VelviTecPro";
            mnuExit.Click += new EventHandler(mnuExit_Click);
            mnuExit.Image = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/VelviTecPro;component/Icons/Exit16x16.png")).Stream);
            ctxTrayMenu.Items.Add(mnuExit);

            QTPTrayNotify.ContextMenuStrip = ctxTrayMenu;
        }

        /// <summary>
        /// Shows the about dialog, with the registered name taken from the license helper.
        /// </summary>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            VelviTecPro.Dialogs.AboutBox1 abox = new VelviTecPro.Dialogs.AboutBox1(this);
                      
            QTPBorderFunctions QTPFunc = new QTPBorderFunctions();

            abox.description.Text = "VelviTecPro";
            abox.description.Text += System.Environment.NewLine;
            abox.description.Text += "Registered To: " + QTPFunc.RegisteredTo;
            abox.Title = "VelviTecPro About Box";
            abox.ShowDialog();
        }

        /// <summary>
        /// Queries WMI for the ProcessorID of every processor and returns one string per processor.
        /// Any exception, including a null property value, makes it return null rather than an
        /// empty array, so callers must handle null.
        /// </summary>
        public string[] ComputerProcessorId()
        {
            try
            {
                return (from x in new

                ManagementObjectSearcher("Select ProcessorID from Win32_Processor").Get().OfType<

                ManagementObject>() select x["ProcessorID"].ToString()).ToArray<string>();
            }
            catch
            {
                return null;
            }
        }



        private void mnuStartServer_Click(object sender, EventArgs e)
        {
            StartServer();
        }

        private void mnuStopServer_Click(object sender, EventArgs e)
        {
            StopServer();
        }

        /// <summary>
        /// Toggles the check mark and applies the new taskbar setting to MainApp, to this window
        /// and to every window owned by MainApp. The foreach cast requires every owned window to be
        /// a QTPWindow, or it throws.
        /// </summary>
        private void mnuShowInTaskBar_Click(object sender, EventArgs e)
        {
            Forms.ToolStripMenuItem target = sender as Forms.ToolStripMenuItem;
            if (target.Checked)
            {
                target.Checked = false;
                this.MainApp.ShowInTaskbar = false;
                this.ShowInTaskbar = false;
                if (this.MainApp.OwnedWindows != null && this.MainApp.OwnedWindows.Count > 0)
                {
                    foreach (QTPWindow thisWindow in this.MainApp.OwnedWindows)
                    {
                        thisWindow.ShowInTaskbar = false;
                    }
                }

            }
            else
            {
                target.Checked = true;
                this.MainApp.ShowInTaskbar = true;
                this.ShowInTaskbar = true;
                if (this.MainApp.OwnedWindows != null && this.MainApp.OwnedWindows.Count > 0)
                {
                    foreach (QTPWindow thisWindow in this.MainApp.OwnedWindows)
                    {
                        thisWindow.ShowInTaskbar = true;
                    }
                }
            }
        }

        private void mnuProperties_Click(object sender, EventArgs e)
        {

            // The startup folder is passed in so the dialog can work with paths relative to the
            // install location.
            VelviTecPro.Dialogs.dlgVelviTecProProperties properties = new VelviTecPro.Dialogs.dlgVelviTecProProperties(this.StartupFolder);
            properties.ShowDialog();

        }

        /// <summary>
        /// Lets the user pick a .qtt template and opens it with that template's saved window
        /// defaults.
        /// </summary>
        private void mnuOpen_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".qtt";
            openFileDialog.CheckFileExists = true;
            openFileDialog.Filter = "VelviTecPro Templates (.qtt)|*.qtt";

            // Topmost is turned off while the file dialog is open so the main window cannot cover
            // it. Afterwards it is set from the menu check, not from its earlier value.
            this.MainApp.Topmost = false;

            if (openFileDialog.ShowDialog() == true)
            {
                ShowDefaultTemplateView(openFileDialog.FileName,null);
            }

            this.MainApp.Topmost = mnuAlwaysOnTop.Checked;
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            this.Close();
            QTPTrayNotify.Visible = false;
        }


        /// <summary>
        /// Toggles the check mark and MainApp.Topmost together, so the two stay in step.
        /// </summary>
        private void mnuAlwaysOnTop_Click(object sender, EventArgs e)
        {
            Forms.ToolStripMenuItem target = sender as Forms.ToolStripMenuItem;
            if (target.Checked)
            {
                target.Checked = false;
                this.MainApp.Topmost = false;
            }
            else
            {
                target.Checked = true;
                this.MainApp.Topmost = true;
            }

        }

        #endregion


        /// <summary>
        /// Any state other than Normal, including Maximized, is restored to Normal.
        /// </summary>
        private void QTPTrayNotify_DoubleClick(object sender, EventArgs e)
        {
            //Normalize if currently Minimized, Minimize if currently Normal
            if (WindowState == WindowState.Normal)
                WindowState = WindowState.Minimized;
            else
                WindowState = WindowState.Normal;
        }



        #region public Methods

        public static void Test()
        {


        }



        #endregion

        #region Methods



        /// <summary>
        /// Opens a template file using the window settings stored in the template itself. A missing
        /// file shows a message; a template that cannot be loaded (null) returns without any
        /// message. reuseMode is passed through to ShowTemplate unchanged; the startup and
        /// tray-menu callers pass null.
        /// </summary>
        public void ShowDefaultTemplateView(string FileName, string reuseMode)
        {
            if (!File.Exists(FileName))
            {
                ShowMessage("Cannot Open Template " + FileName);
                return;
            }
            else
            {
                QTPTemplate thisTemplate = QTPTemplateFromFileName(FileName);
                if (thisTemplate == null)
                {
                    return;
                }


                ShowTemplate(FileName, thisTemplate.Default_Monitor, thisTemplate.Default_WindowMode,
                                thisTemplate.Default_Width, thisTemplate.Default_Height,
                                thisTemplate.Default_HAlign, thisTemplate.Default_VAlign,
                                thisTemplate.Default_IsPrimary, thisTemplate.Default_IsModal, thisTemplate.Default_IsTopMost, thisTemplate.Default_LockWidth, thisTemplate.Default_LockHeight, reuseMode);
            }
        }

        #region Config Primary View

        #endregion

        /// <summary>
        /// Maps a path beginning with "\Templates" (a 10-character, case-sensitive prefix) onto the
        /// configured templates folder, keeping only the file name. Example: "\Templates\Menu.qtt"
        /// becomes TemplatesFolder + "\Menu.qtt". Subfolders are dropped, so "\Templates\Sub\A.qtt"
        /// also becomes TemplatesFolder + "\A.qtt". Any other path is returned unchanged.
        /// </summary>
        private string ConvertTemplateFolder(string FolderName)
        {
            // The length check keeps Substring from throwing on paths shorter than the prefix.
            if (FolderName.Length >= 10)
            {
                if (FolderName.Substring(0, 10) == @"\Templates")
                {
                    string FileName = Path.GetFileName(FolderName);
                    return Settings.Default.TemplatesFolder + @"\" + FileName;
                }
                else
                {
                    return FolderName;
                }
            }
            else
            {
                return FolderName;
            }
        }
        #endregion
    }



}
