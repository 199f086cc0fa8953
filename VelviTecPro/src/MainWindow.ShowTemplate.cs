/*
 * Loads a template file and shows it either in the main window or in a new owned window, sized and
 * placed on a chosen monitor. ShowTemplate runs the template's Pre-Load macros, registers its
 * timers and opens any data sources not already open. It then builds a scaled canvas with one
 * element per control, shows the window, adds the background and runs the Load macros. Every timer
 * created here shares NewTimer_Tick, which finds its definition by name in the window-wide
 * QTPTimers list. AddExcludeRegions runs after the controls are built: it puts the background
 * behind them and cuts holes where EXCLUDEWINDOW controls sit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Printing;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using RalteVia;
using RalteVia.DataSources;
using AWC = Awesomium.Windows.Controls;
using System.Windows.Interop;

namespace VelviTecPro
{
    /// <summary>
    /// MainWindow.xaml 
    /// </summary>
    public partial class MainWindow : QTPWindow
    {

        #region ShowTemplate

        /// <summary>
        /// MonitorNum is 1-based, and 0 means the template has no default view. WindowWidth and
        /// WindowHeight are percentages of the monitor's working area, and they are used only when
        /// WindowMode is neither full screen nor actual size. ReUseMode "Do Nothing" skips a file
        /// that is already shown and "Close" toggles it off; any other value loads it regardless.
        /// The main window is reused when isPrimary is set, and otherwise a new owned window is
        /// created.
        /// </summary>
        private void ShowTemplate(string TemplateFileName, int MonitorNum, string WindowMode, double WindowWidth, double WindowHeight, string hAlign, string vAlign, 
                                       bool isPrimary, bool isDialog, bool isTopMost, bool LockHRatio, bool LockVRatio, string ReUseMode)
        {
            // Every failure inside the method ends up in the single catch below and is reported
            // through ShowMessage, so a caller never sees an exception from here.
            try
            {
                //kill all primary macros if there are any before showing new template
                if (isPrimary && MainApp != null && MainApp.QTPTemplate != null && MainApp.QTPTemplate.QTPMacroDefs != null && MainApp.QTPTemplate.QTPMacroDefs.Count > 0)
                {
                    // Before a primary load replaces the main window's template, that template's
                    // Close macros run, passing "0" where later calls pass a window tag.
                    RunMacros(MainApp.QTPTemplate.QTPMacroDefs, "Close", "0", "0");
                }

                // A placeholder template keeps the FileName comparisons below from working on a
                // null template when nothing has been shown yet.
                if (MainApp.QTPTemplate == null)
                {
                    MainApp.QTPTemplate = new QTPTemplate();
                }

                // A monitor of 0 is not rejected: it becomes full screen on the first monitor, a
                // message is shown and the load still goes ahead.
                if (MonitorNum == 0)
                {
                    WindowMode = "Full Screen";
                    MonitorNum = 1;
                    ShowMessage("No Default View");
                }

                // Screens are counted from 1, so with two monitors only 1 and 2 pass. Any other
                // value stops the load here, after any primary Close macros above have already
                // run.
                if (MonitorNum <= 0 || MonitorNum > System.Windows.Forms.Screen.AllScreens.Length)
                {
                    ShowMessage("Invalid Monitor : " + MonitorNum);
                    return;
                }

                // A null result ends the call without touching any window.
                QTPTemplate NewTemplate = QTPTemplateFromFileName(TemplateFileName);
                if (NewTemplate == null)
                {
                    return;
                }
                
                //check if the template is currently open
                if (ReUseMode == "Do Nothing")
                {
                    // Matching is exact string equality on FileName, so the same file given with a
                    // different path or letter case counts as a different template.
                    if (MainApp.QTPTemplate.FileName == NewTemplate.FileName)
                    {
                        return;
                    }

                    foreach (QTPWindow thisWindow in MainApp.OwnedWindows)
                    {
                        if (thisWindow.QTPTemplate != null && thisWindow.QTPTemplate.FileName == NewTemplate.FileName)
                        {
                            return;
                        }
                    }
                }
                else if (ReUseMode == "Close")
                {

                    // In "Close" mode this call works as a toggle for owned windows. Every owned
                    // window showing this file is closed and the method returns without reopening
                    // it. The main window only gets its Close macros run, and then the template is
                    // loaded into it again; for a primary load they have already run above.
                    List<QTPWindow> WindowsToClose = new List<QTPWindow>();

                    if (!isPrimary && MainApp.QTPTemplate.FileName == NewTemplate.FileName)
                    {
                        RunMacros(MainApp.QTPTemplate.QTPMacroDefs, "Close", "0", "0");
                    }

                    // Only matches among owned windows set this flag. A match on the main window
                    // alone therefore lets the method carry on and load the template into it
                    // again.
                    bool hadToClose = false;

                    // Matches are first gathered into a separate list and then closed in a second
                    // pass.
                    foreach (QTPWindow thisWindow in MainApp.OwnedWindows)
                    {
                        if (thisWindow.QTPTemplate != null && thisWindow.QTPTemplate.FileName == NewTemplate.FileName)
                        {
                            WindowsToClose.Add(thisWindow);
                            hadToClose = true;
                        }
                    }

                    foreach (QTPWindow WindowToClose in WindowsToClose)
                    {
                        // Each closing window's Close macros run with its own Tag, which holds its
                        // window ID, using the macro definitions of the newly parsed copy of the
                        // file.
                        RunMacros(NewTemplate.QTPMacroDefs, "Close", WindowToClose.Tag.ToString(), "0");
                        WindowToClose.Close();
                    }

                    if (hadToClose)
                    {
                        return;
                    }
                }

                //check for and run macros/datasources/timers
                {

                    //run macros needed before loading display
                    if (NewTemplate.QTPMacroDefs != null && NewTemplate.QTPMacroDefs.Count > 0)
                    {
                        // The tag is the ID the window is about to get. Primary loads use "1",
                        // while owned windows use NextWindowID, which is only assigned and
                        // incremented further down. For example, if NextWindowID is 5, Pre-Load
                        // sees "5", the window's Tag becomes 5 and the counter moves to 6.
                        string thisTag;

                        if (isPrimary)
                        {
                            thisTag = "1";
                        }
                        else
                        {
                            thisTag = NextWindowID.ToString();
                        }

                        RunMacros(NewTemplate.QTPMacroDefs, "Pre-Load", thisTag, "0");
                    }


                    //deal with any timer being created
                    if (NewTemplate.QTPTimers != null && NewTemplate.QTPTimers.Count > 0)
                    {

                        // Each timer definition gets its own DispatcherTimer, and both are
                        // appended to window-wide lists that this method never prunes. Showing the
                        // same template again therefore adds another timer under the same name.
                        foreach (QTPTimer thisQTPTimer in NewTemplate.QTPTimers)
                        {
                            DispatcherTimer NewTimer = new DispatcherTimer();

                            // NewTimer_Tick uses the name as its only link back to the definition.
                            // If two definitions share a name, both timers find the first one in
                            // QTPTimers.
                            NewTimer.Tag = thisQTPTimer.Name;
                            NewTimer.Tick += new EventHandler(NewTimer_Tick);
                            NewTimer.Interval = thisQTPTimer.Interval;

                            // Timers without AutoStart are registered but left stopped. Resetting
                            // ActualRepeatCount makes a repeat limit count from this start.
                            if (thisQTPTimer.AutoStart)
                            {
                                thisQTPTimer.ActualRepeatCount = 0;
                                NewTimer.Start();
                            }

                            if (DispatcherTimers == null)
                            {
                                DispatcherTimers = new List<DispatcherTimer>();
                            }

                            DispatcherTimers.Add(NewTimer);

                            if (QTPTimers == null)
                            {
                                QTPTimers = new List<QTPTimer>();
                            }

                            QTPTimers.Add(thisQTPTimer);
                        }

                    }

                    //deal with the datasources
                    if (NewTemplate.GenericDataSources != null && NewTemplate.GenericDataSources.Count > 0)
                    {

                        // The type code is matched case-insensitively against five values, and any
                        // other type is skipped. For each known type, an instance already open for
                        // the same file is reused; otherwise one is opened. The opened instance is
                        // not used further in this method.
                        foreach (GenericDataSource thisGDS in NewTemplate.GenericDataSources)
                        {
                            if (thisGDS.Type.ToUpper() == "KSDP")
                            {
                                KSDataPort DataSource = null;

                                if (KSDataPortDataSources != null && KSDataPortDataSources.Count > 0)
                                {
                                    //look in existing datasources
                                    DataSource = KSDataPortDataSources.Find(kdp => kdp.DataSourceFileName == thisGDS.FileName);
                                }

                                //if it isn't already open, open it
                                if (DataSource == null)
                                {
                                    DataSource = GetKSDPDataSource(thisGDS.FileName, true);
                                    // Setting DataSourceFileName here gives the new instance the
                                    // same key that the Find above compares against.
                                    DataSource.DataSourceFileName = thisGDS.FileName;                                    
                                }
                            }
                            else if (thisGDS.Type.ToUpper() == "KSCD")
                            {
                                KSCustomerDisplay DataSource = null;

                                if (KSCustomerDisplayDataSources != null && KSCustomerDisplayDataSources.Count > 0)
                                {
                                    //look in existing datasources
                                    DataSource = KSCustomerDisplayDataSources.Find(kdcd => kdcd.DataSourceFileName == thisGDS.FileName);
                                }

                                //if it isn't already open, open it
                                if (DataSource == null)
                                {
                                    DataSource = GetKSCustomerDisplayDataSource(thisGDS.FileName);
                                    DataSource.DataSourceFileName = thisGDS.FileName;                                    
                                }
                            }
                            else if (thisGDS.Type.ToUpper() == "SCS")
                            {
                                ScaleSerialDataSource DataSource = null;

                                if (ScaleSerialDataSources != null && ScaleSerialDataSources.Count > 0)
                                {
                                    //look in existing datasources
                                    DataSource = ScaleSerialDataSources.Find(scs => scs.DataSourceFileName == thisGDS.FileName);
                                }

                                //if it isn't already open, open it
                                if (DataSource == null)
                                {
                                    DataSource = GetScaleDataSource(thisGDS.FileName);
                                    DataSource.DataSourceFileName = thisGDS.FileName;                                    
                                }
                            }
                            else if (thisGDS.Type.ToUpper() == "KSOF")
                            {
                                KeystrokeScaleOut DataSource = null;

                                if (KeystrokeScaleOutDataSources != null && KeystrokeScaleOutDataSources.Count > 0)
                                {
                                    //look in existing datasources
                                    DataSource = KeystrokeScaleOutDataSources.Find(ksof => ksof.DataSourceFileName == thisGDS.FileName);
                                }

                                //if it isn't already open, open it
                                if (DataSource == null)
                                {
                                    DataSource = GetKeystrokeScaleOutDataSource(thisGDS.FileName);
                                    DataSource.DataSourceFileName = thisGDS.FileName;                                    
                                }
                            }
                            else if (thisGDS.Type.ToUpper() == "PC")
                            {
                                PokerClockDataSource DataSource = null;

                                if (PokerClockDataSources != null && PokerClockDataSources.Count > 0)
                                {
                                    //look in existing datasources
                                    DataSource = PokerClockDataSources.Find(pc => pc.DataSourceFileName == thisGDS.FileName);
                                }

                                //if it isn't already open, open it
                                if (DataSource == null)
                                {
                                    DataSource = GetPokerClockDataSource(thisGDS.FileName);
                                    DataSource.DataSourceFileName = thisGDS.FileName;
                                }
                            }
                        }
                    }
                }


                {
                    //create a new or use the main one
                    QTPWindow CurrentWindow = null;                    
                    TemplateViewer CurrentViewer = null;
                    
                    // A primary load reuses the main window and its existing viewer. An owned load
                    // builds a fresh window and viewer.
                    if (isPrimary)
                    {

                        CurrentWindow = MainApp;

                        //if we're reusing the main window, switch off the primary/main template
                        //note: we have to do this or SWitchTemplatees in the TemplateViewer code will prevent displaying what we think is a new display.
                        CurrentViewer = this.FindVisualChild<TemplateViewer>(CurrentWindow);

                        if (CurrentViewer != null)
                        {
                            // The content is cleared before the new canvas is set, as the comment
                            // above explains.
                            CurrentViewer.Content = null;                            
                        }

                        // The main window's title gets a "* " prefix and owned windows get the
                        // bare name. For example, a file named Menu.xml gives "* Menu" for the
                        // main window and "Menu" for an owned one.
                        CurrentWindow.Title = "* " + System.IO.Path.GetFileNameWithoutExtension(TemplateFileName);
                    }
                    else
                    {
                        CurrentWindow = new QTPWindow();
                        CurrentViewer = new TemplateViewer();
                        CurrentWindow.Content = CurrentViewer;
                        // Setting the owner is what makes this window appear in
                        // MainApp.OwnedWindows, which the reuse checks above search by template
                        // file name.
                        CurrentWindow.Owner = MainApp;
                        // WPF accepts a transparent window only when its WindowStyle is None, and
                        // that style is set below before the window is shown.
                        CurrentWindow.AllowsTransparency = true;

                        // The Tag holds the integer window ID that is later turned into a string
                        // and passed to AddFEFromControl and the macros for this window.
                        CurrentWindow.Tag = NextWindowID;
                        NextWindowID++;

                        CurrentWindow.Title =  System.IO.Path.GetFileNameWithoutExtension(TemplateFileName);
                    }

                    // Browser child windows from the previous template on a reused main window are
                    // closed. A newly created window has none, so it skips this step.
                    if (CurrentWindow != null && CurrentWindow.WebBrowserChildren != null && CurrentWindow.WebBrowserChildren.Count > 0)
                    {
                        foreach (WebBrowserWindow thisWindow in CurrentWindow.WebBrowserChildren)
                        {
                            thisWindow.Close();
                        }
                    }

                    // Clearing the list before the controls are built means any browser children
                    // found after Show come from this load.
                    CurrentWindow.WebBrowserChildren = null;

                    //now set the new values
                    CurrentWindow.DefaultMonitor = MonitorNum;
                    CurrentWindow.WindowState = System.Windows.WindowState.Normal;
                    CurrentWindow.ShowInTaskbar = mnuShowInTaskBar.Checked;
                    CurrentWindow.WindowStyle = System.Windows.WindowStyle.None;
                    CurrentWindow.Background = null;
                    
                    CurrentWindow.QTPTemplate = NewTemplate;

                    Canvas NewCanvas = new Canvas();
                    
                    CurrentViewer.UpdateContent(NewCanvas, false, false, false, false, false);

                    System.Windows.Data.Binding NewBinding = new System.Windows.Data.Binding();
                    NewBinding.Source = NewTemplate;
                    NewBinding.Converter = new QTPColorConverter(GetMediaFolder());
                    NewBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                    NewBinding.Path = new PropertyPath("Background");

                    QTPColorConverter NewConv = new QTPColorConverter(GetMediaFolder());
                    NewConv.Convert(NewTemplate.Background, typeof(Brush), null, null);

                    // AllScreens is indexed from 0 while MonitorNum counts from 1, and the range
                    // check above keeps this index valid.
                    System.Windows.Forms.Screen TargetScreen = System.Windows.Forms.Screen.AllScreens[MonitorNum - 1];

                    //because WPPF uses device independent units, we have to work out how to convert to what its actually using
                    PresentationSource _PreSource = PresentationSource.FromVisual(this);

                    double DeviceUnitsPerWPFUnitWidth = 0;
                    double DeviceUnitsPerWPFUnitHeight = 0;

                    if (_PreSource != null)
                    {
                        DeviceUnitsPerWPFUnitWidth = _PreSource.CompositionTarget.TransformToDevice.M11;
                        DeviceUnitsPerWPFUnitHeight = _PreSource.CompositionTarget.TransformToDevice.M22;
                    }

                    // With no presentation source, such as before the main window has been shown,
                    // the factors fall back to 1 so the divisions below stay finite.
                    if (DeviceUnitsPerWPFUnitWidth == 0)
                    {
                        DeviceUnitsPerWPFUnitWidth = 1;
                    }

                    if (DeviceUnitsPerWPFUnitHeight == 0)
                    {
                        DeviceUnitsPerWPFUnitHeight = 1;
                    }

                    // Full screen fills the working area and disables dragging. For example, a
                    // 1920x1040 working area at a factor of 1.25 gives a 1536x832 window.
                    if (WindowMode.ToUpper() == "FULL SCREEN")
                    {
                        CurrentWindow.Left = TargetScreen.WorkingArea.Left;
                        CurrentWindow.Top = TargetScreen.WorkingArea.Top;         
                        CurrentWindow.CanDrag = false;
                        CurrentWindow.Width = TargetScreen.WorkingArea.Width / DeviceUnitsPerWPFUnitWidth;
                        CurrentWindow.Height = TargetScreen.WorkingArea.Height / DeviceUnitsPerWPFUnitHeight;
                    }
                    else if (WindowMode.ToUpper() == "ACTUAL SIZE")
                    {
                        CurrentWindow.CanDrag = true;
                        // In actual size each template column and row is 100 units. For example, 8
                        // columns at a factor of 1.25 give 800 / 1.25 = 640 units of width. The
                        // CanvasWidthX and CanvasHeightX values set here are recomputed from the
                        // window size further down.
                        CurrentWindow.Width = NewTemplate.Columns * 100 / DeviceUnitsPerWPFUnitWidth;
                        CurrentWindow.Height = NewTemplate.Rows * 100 / DeviceUnitsPerWPFUnitHeight;
                        CurrentWindow.CanvasWidthX = 1;
                        CurrentWindow.CanvasHeightX = 1;
                    }
                    else
                    {
                        // If both locks are set, the vertical lock wins. Its width comes from the
                        // percentage and its height follows the template's shape. For example, a
                        // 1600-unit working width at 50% gives 800, and a 4-row by 8-column
                        // template gives 800 * 0.5 = 400.
                        if (LockVRatio)
                        {
                            CurrentWindow.Width = (TargetScreen.WorkingArea.Width / DeviceUnitsPerWPFUnitWidth) * (WindowWidth / 100d);
                            double HToWFactor = (double)NewTemplate.Rows / NewTemplate.Columns;
                            CurrentWindow.Height = CurrentWindow.Width * HToWFactor;

                        }
                        else if (LockHRatio)
                        {
                            // Here the height comes from the percentage and the width follows the
                            // shape. For example, a 900-unit height at 50% gives 450, and 8
                            // columns over 4 rows makes the width 450 * 2 = 900.
                            CurrentWindow.Height = (TargetScreen.WorkingArea.Height / DeviceUnitsPerWPFUnitHeight) * (WindowHeight / 100d);
                            double WToHFactor = (double)NewTemplate.Columns / NewTemplate.Rows;
                            CurrentWindow.Width = CurrentWindow.Height * WToHFactor;
                        }
                        else
                        {
                            // Without a lock, the two percentages apply separately, so the canvas
                            // can be stretched unevenly.
                            CurrentWindow.Width = (TargetScreen.WorkingArea.Width / DeviceUnitsPerWPFUnitWidth) * (WindowWidth / 100d);
                            CurrentWindow.Height = (TargetScreen.WorkingArea.Height / DeviceUnitsPerWPFUnitHeight) * (WindowHeight / 100d);
                        }

                        CurrentWindow.CanDrag = true;
                    }

                    // An alignment string that matches no case leaves Left or Top as it was. For
                    // CENTER, a 1920-wide working area starting at 1920 with an 800-wide window
                    // gives Left = 1920 + (960 - 400) = 2480.
                    if (WindowMode.ToUpper() != "FULL SCREEN")
                    {
                        double ScreenXStart = TargetScreen.WorkingArea.Left / DeviceUnitsPerWPFUnitWidth;
                        double ScreenWidth = TargetScreen.WorkingArea.Width / DeviceUnitsPerWPFUnitWidth;

                        switch (hAlign.ToUpper())
                        {
                            case "LEFT":
                                CurrentWindow.Left = ScreenXStart;
                                break;

                            case "CENTER":
                                CurrentWindow.Left = ScreenXStart + (ScreenWidth / 2 - CurrentWindow.Width / 2);
                                break;

                            case "RIGHT":
                                CurrentWindow.Left = ScreenXStart + (ScreenWidth - CurrentWindow.Width);
                                break;
                        }

                        double ScreenYStart = TargetScreen.WorkingArea.Top / DeviceUnitsPerWPFUnitHeight;
                        double ScreenHeight = TargetScreen.WorkingArea.Height / DeviceUnitsPerWPFUnitHeight;

                        switch (vAlign.ToUpper())
                        {
                            case "TOP":
                                CurrentWindow.Top = ScreenYStart;
                                break;

                            case "MIDDLE":
                                CurrentWindow.Top = ScreenYStart + (ScreenHeight / 2 - CurrentWindow.Height / 2);
                                break;

                            case "BOTTOM":
                                CurrentWindow.Top = ScreenYStart + (ScreenHeight - CurrentWindow.Height);
                                break;
                        }

                    }
                    
                    // The canvas is always Columns*100 by Rows*100 logical units, and the scale
                    // maps it onto the window. For example, a 640-unit-wide window over 8 columns
                    // gives 640 / 800 = 0.8. LayoutTransform makes layout use the scaled size.
                    NewCanvas.Width = NewTemplate.Columns * 100;
                    NewCanvas.Height = NewTemplate.Rows * 100;
                    CurrentWindow.CanvasWidthX = CurrentWindow.Width / (NewTemplate.Columns * 100);
                    CurrentWindow.CanvasHeightX = CurrentWindow.Height / (NewTemplate.Rows * 100);

                    ScaleTransform NewScale = new ScaleTransform();
                    NewScale.ScaleX = CurrentWindow.CanvasWidthX;
                    NewScale.ScaleY = CurrentWindow.CanvasHeightX;
                    NewCanvas.LayoutTransform = NewScale;

                    if (NewTemplate.QTPControls != null && NewTemplate.QTPControls.Count > 0)
                    {
                        foreach (QTPControl thisQTPControl in NewTemplate.QTPControls)
                        {
                            // Each control is turned into an element on the canvas and tagged with
                            // this window's ID.
                            AddFEFromControl(CurrentWindow.Tag.ToString(), NewCanvas, thisQTPControl, NewTemplate);
                        }
                    }

                    // A primary window is always made topmost, whatever isTopMost says.
                    if (isTopMost || isPrimary)
                    {
                        CurrentWindow.Topmost = true;
                    }
                    else
                    {
                        CurrentWindow.Topmost = false;
                    }

                    // ShowDialog blocks until the dialog closes. For a dialog, the browser
                    // children, background, Load macros and idle setup below therefore run only
                    // after it has been closed.
                    if (isDialog)
                    {                        
                        CurrentWindow.ShowDialog();
                    }
                    else
                    {
                        CurrentWindow.Show();
                    }

                    if (CurrentWindow.WebBrowserChildren != null && CurrentWindow.WebBrowserChildren.Count > 0)
                    {
                        foreach (WebBrowserWindow thisWindow in CurrentWindow.WebBrowserChildren)
                        {
                            // Each browser child gets its own try, so a failure on one does not
                            // stop the others from being shown.
                            try
                            {
                                thisWindow.Owner = CurrentWindow;
                                thisWindow.Show();
                                thisWindow.Topmost = true;
                            }
                            catch { }
                        }
                    }


                    // The background is added after the controls, and its z-index of -1 keeps it
                    // behind them anyway.
                    AddExcludeRegions(NewTemplate, NewCanvas);


                    //now do what we need to do after loading
                    if (NewTemplate.QTPMacroDefs != null && NewTemplate.QTPMacroDefs.Count > 0)
                    {
                        // Load macros run with the same window tag that the controls were given.
                        RunMacros(NewTemplate.QTPMacroDefs, "Load", CurrentWindow.Tag.ToString(), "0");
                    }

                    //On Idle?
                    if (NewTemplate.QTPMacroDefs != null && NewTemplate.QTPMacroDefs.Count > 0)
                    {
                        // FindAll returns a list even when nothing matches, so every template that
                        // has macro definitions replaces QTPIdleMacros, possibly with an empty
                        // list. A template without any macros leaves the previous list in place.
                        List<QTPMacroDef> QTPMacrosWithIdle = NewTemplate.QTPMacroDefs.FindAll(qtpmd => qtpmd.Event.ToUpper() == "IDLE");

                        if (QTPMacrosWithIdle != null)
                        {
                            QTPIdleMacros = QTPMacrosWithIdle;
                        }

                    }


                    //Check for any toggles which state the CapsLock should be on by default, if it isn't then switch it on
                    if (NewTemplate != null && NewTemplate.QTPControls != null && NewTemplate.QTPControls.Count > 0)
                    {
                        SetCapsLockStateForQTPControl(NewTemplate.QTPControls);
                    }
                }
            }
            catch (Exception MyException)
            {
                // The error text is compared exactly, so only that single message is suppressed
                // and every other error is shown.
                if (MyException.Message.ToString() != "Cannot set Owner property to a Window that has been closed.")
                {
                    ShowMessage("Error Showing Template : " + MyException.Message);
                }
            }

        }

        #endregion

        #region NewTimer_Tick

        /// <summary>
        /// RepeatCount 0 means the timer repeats without limit. With RepeatCount 3, ticks one to
        /// three raise ActualRepeatCount to 1, 2 and 3, and the macros run each time. The third
        /// tick also disables the timer. If the timer has no macros, the method returns before
        /// counting, so the count never advances. Macros always receive "1" as their tag, whichever
        /// window loaded the timer.
        /// </summary>
        private void NewTimer_Tick(object sender, EventArgs e)
        {
            //at tick do whatever we should do
            if (QTPTimers == null || QTPTimers.Count == 0)
            {
                return;
            }

            DispatcherTimer thisTimer = sender as DispatcherTimer;
            // The DispatcherTimer's Tag carries the definition's name, and Find returns the first
            // definition with that name.
            QTPTimer TimerDetails = QTPTimers.Find(qtpt => qtpt.Name == thisTimer.Tag.ToString());

            if (TimerDetails == null)
            {
                // A timer without a matching definition is stopped. Clearing the local variable
                // does not remove the timer from DispatcherTimers.
                thisTimer.Stop();
                thisTimer = null;
                return;
            }

            //do we need to run if we get here?
            if (TimerDetails.RepeatCount == 0 || TimerDetails.ActualRepeatCount < TimerDetails.RepeatCount)
            {
                //any macros to run?
                if (TimerDetails.MacroDefs == null || TimerDetails.MacroDefs.Count == 0)
                {
                    return;
                }

                TimerDetails.ActualRepeatCount++;

                if (TimerDetails.ActualRepeatCount >= TimerDetails.RepeatCount && TimerDetails.RepeatCount > 0)
                {
                    thisTimer.IsEnabled = false;
                }

                RunMacros(TimerDetails.MacroDefs, "Tick", "1", "0");
            }

        }

        #endregion

        #region AddExcludeRegions

        /// <summary>
        /// A template without a background adds nothing. Otherwise a Path the size of the logical
        /// canvas is filled with the background brush, and its outline has EXCLUDEWINDOW controls
        /// cut out of it.
        /// </summary>
        private void AddExcludeRegions(QTPTemplate TargetTemplate, System.Windows.Controls.Canvas TargetCanvas)
        {

            if (TargetTemplate.Background == null)
            {
                return;
            }

            //generate away the transformed background - side has the edges done ok so don't add spaces at the edges
            System.Windows.Shapes.Path BackgroundPath = new System.Windows.Shapes.Path();
            BackgroundPath.Width = TargetTemplate.Columns * 100;
            BackgroundPath.Height = TargetTemplate.Rows * 100;
            Canvas.SetLeft(BackgroundPath, 0);
            Canvas.SetTop(BackgroundPath, 0);
            Panel.SetZIndex(BackgroundPath, -1);
            

            Brush BackgroundFill = null;

            //add in the background geometry
            string TargetBackgroundType = TargetTemplate.Background.Type;

            // A null type is replaced with a value that matches no case, so it gets the linear
            // gradient in the default branch.
            if (TargetBackgroundType == null)
            {
                TargetBackgroundType = "IwasNull";
            }

            switch (TargetBackgroundType.ToUpper())
            {
                case "IMAGE":
                    ImageBrush imgBkGround = new ImageBrush();
                    string ShortPath = TargetTemplate.Background.ImageSource;

                    // Paths beginning with \Media are remapped to the configured media folder,
                    // keeping only the file name. For example, \Media\sub\bg.png becomes the media
                    // folder plus \bg.png, dropping the subfolder. Other paths go to the Uri
                    // unchanged, whether relative or absolute.
                    if (ShortPath.Length >= 6 && ShortPath.Substring(0, 6) == "\\Media")
                    {
                        ShortPath = VelviTecPro.Properties.Settings.Default.MediaFolder + "\\" + System.IO.Path.GetFileName(ShortPath);
                    }

                    imgBkGround.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(ShortPath, UriKind.RelativeOrAbsolute));
                    BackgroundFill = imgBkGround;
                    break;

                case "RADIAL":
                    RadialGradientBrush rgbBkGround = new RadialGradientBrush();
                    // Only the gradient origin comes from the template. Center and radii keep the
                    // brush defaults.
                    rgbBkGround.GradientOrigin = new Point(TargetTemplate.Background.OriginX, TargetTemplate.Background.OriginY);

                    foreach (QTPGradientStop thisGStop in TargetTemplate.Background.GradientStops)
                    {
                        GradientStop NewGS = new GradientStop();
                        NewGS.Color = thisGStop.GradientColor;
                        NewGS.Offset = thisGStop.Offset;
                        rgbBkGround.GradientStops.Add(NewGS);
                    }

                    BackgroundFill = rgbBkGround;
                    break;

                // Any type other than IMAGE or RADIAL, including the null placeholder, gets a
                // linear gradient between the template's start and end points.
                default:
                    LinearGradientBrush lgbBkGround = new LinearGradientBrush();
                    lgbBkGround.StartPoint = new Point(TargetTemplate.Background.StartPoint1, TargetTemplate.Background.StartPoint2);
                    lgbBkGround.EndPoint = new Point(TargetTemplate.Background.EndPoint1, TargetTemplate.Background.EndPoint2);

                    foreach (QTPGradientStop thisGStop in TargetTemplate.Background.GradientStops)
                    {
                        GradientStop NewGS = new GradientStop();
                        NewGS.Color = thisGStop.GradientColor;
                        NewGS.Offset = thisGStop.Offset;
                        lgbBkGround.GradientStops.Add(NewGS);
                    }

                    BackgroundFill = lgbBkGround;
                    break;
            }

            BackgroundPath.Fill = BackgroundFill;

            //add in any exclude regions
            List<QTPControl> ExcludeRegion = TargetTemplate.QTPControls == null ? new List<QTPControl>() : TargetTemplate.QTPControls.FindAll(qtpc => qtpc.Type.ToUpper() == "EXCLUDEWINDOW");

            RectangleGeometry rgMain = new RectangleGeometry();
            rgMain.Rect = new Rect(0, 0, TargetTemplate.Columns * 100, TargetTemplate.Rows * 100);

            Geometry ExcludeGeo = rgMain;
            Geometry CombinedGeo = rgMain;

            // Each region is cut from the result so far. After two regions the shape is (full -
            // r1) - r2. The corner radius uses TopLeft for X and BottomRight for Y. ExcludeGeo and
            // CombinedGeo always end up holding the same geometry.
            foreach (QTPControl thisQTPC in ExcludeRegion)
            {

                RectangleGeometry rg1 = new RectangleGeometry();
                rg1.Rect = new Rect(thisQTPC.Left, thisQTPC.Top, thisQTPC.Width, thisQTPC.Height);

                rg1.RadiusX = thisQTPC.CornerRadius.TopLeft;
                rg1.RadiusY = thisQTPC.CornerRadius.BottomRight;

                CombinedGeometry cg = new CombinedGeometry();
                cg.GeometryCombineMode = GeometryCombineMode.Exclude;
                cg.Geometry1 = CombinedGeo;
                cg.Geometry2 = rg1;
                ExcludeGeo = cg;
                CombinedGeo = cg;
            }

            BackgroundPath.Data = ExcludeGeo;

            TargetCanvas.Children.Add(BackgroundPath);

        }

        #endregion

    }
}
