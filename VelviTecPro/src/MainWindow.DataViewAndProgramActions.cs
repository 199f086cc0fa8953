/*
 * Carries out macro actions on data views (ListBox controls), data grids inside Border controls,
 * and external programs for the main window, and keeps cached data source objects. Each m-prefixed
 * handler receives a QTPMacroAction whose Parameters entries are "label;value" strings and whose
 * Action text chooses the operation. Handlers look up template controls by name with
 * FindQTPControlsByName, find the live WPF elements for those names, and then act on them. Program
 * actions resolve a QTPProgram with GetTargetProgram and find its process from the window handle
 * stored as text in ProgramHandle, falling back to a process-name lookup. Shared state lives in
 * Programs, thisActiveProgram and the Folder, CSV and KSDataPort caches.
 */
#pragma warning disable 1591

namespace VelviTecPro {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using RalteVia;
    using RalteVia.DataSources;
    public partial class MainWindow : QTPWindow, System.Windows.Markup.IComponentConnector {

        #region DataView Functions

        /// <summary>
        /// Rebinds each ListBox named by the action's first parameter to its data source. When the
        /// control's Tag names no Storyboard resource and AutoScroll is on, the list then jumps to
        /// its far scroll offset.
        /// </summary>
        private void mRefreshDataView(string WindowID, QTPMacroAction Action) {
            string SelectedControlID = Action.Parameters[0];
            // Parameters hold "label;value" text and Split(';')[1] takes the value.
            // "DataView;Orders" gives "Orders", and text with no ';' throws
            // IndexOutOfRangeException. Every handler below reads its parameters this way.
            string ControlID = SelectedControlID.Split(';')[1];
            List<QTPControl> dataViews = this.FindQTPControlsByName(ControlID);
            foreach (QTPControl dataViewItem in dataViews) {
                List<FrameworkElement> dataViewControls = this.MainApp.FindElementByName(dataViewItem.Name);
                // A null result returns from the whole method, so any data views later in the list
                // are not refreshed.
                if (dataViewControls == null)
                {
                    return;
                }
                foreach (var dataViewControl in dataViewControls) {
                    // The exact-type test matches only a plain ListBox. An element of a class
                    // derived from ListBox is skipped.
                    if (dataViewControl.GetType() == typeof(ListBox)) {
                        ListBox dataView = dataViewControl as ListBox;
                        AniScrollViewer dataViewScrollViewer = this.FindVisualChild<AniScrollViewer>(dataView);
                        // UpdateLayout runs after the new data source is set so that ExtentHeight
                        // and ExtentWidth reflect the new items before the scroll offsets are
                        // worked out from them.
                        this.SetDataListDataSource(dataView, dataViewItem.DataSourceFileName, dataViewItem);
                        dataView.UpdateLayout();
                        try {
                            // FindResource throws when no resource has that key, and a null Tag
                            // throws at ToString. Either exception sends control to the catch
                            // block, which means auto-scrolling happens only when no resource is
                            // found for the Tag.
                            var s = this.FindResource(dataView.Tag.ToString());
                            if (s != null) {
                                Storyboard dvSB = (Storyboard)this.FindResource(dataView.Tag.ToString());
                            }
                        }
                        catch {
                            if (dataViewItem.AutoScroll)
                            {
                                // The list scrolls only when its content overflows the viewport in
                                // either direction. With ExtentHeight 800 and ViewportHeight 300
                                // the vertical target is 500, which is the bottom offset. With no
                                // overflow both differences would be zero or negative.
                                if (dataViewScrollViewer.ExtentHeight > dataViewScrollViewer.ViewportHeight || dataViewScrollViewer.ExtentWidth > dataViewScrollViewer.ViewportWidth)
                                {
                                    this.ScrollToPosition(dataViewScrollViewer.ExtentWidth - dataViewScrollViewer.ViewportWidth, dataViewScrollViewer.ExtentHeight - dataViewScrollViewer.ViewportHeight, (ListBox)dataViewControl, dataViewItem);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls or changes the selection of each ListBox data view named by the first parameter.
        /// The exact Action text picks the operation, and text that matches no case does nothing.
        /// </summary>
        private void mSelectDataViewRow(string WindowID, QTPMacroAction Action) {
            string selectedControlID = Action.Parameters[0];
            string ControlID = selectedControlID.Split(';')[1];
            List<QTPControl> dataViews = this.FindQTPControlsByName(ControlID);
            foreach (QTPControl dataViewItem in dataViews) {
                List<FrameworkElement> dataViewControls = this.MainApp.FindElementByName(dataViewItem.Name);
                // A null element list shows a message and returns, which leaves any remaining data
                // views untouched.
                if (dataViewControls == null) {
                    MessageBox.Show("You have have the selected a Data View. Please Select a Data View in the Action Settings");
                    return;
                }
                foreach (var dataViewControl in dataViewControls) {
                    if (dataViewControl.GetType() == typeof(ListBox)) {
                        ListBox dataView = dataViewControl as ListBox;
                        AniScrollViewer dataViewScrollViewer = this.FindVisualChild<AniScrollViewer>(dataViewControl as ListBox);
                        if (dataViewScrollViewer == null)
                        {
                            MessageBox.Show("The Select Data View could not be found on this Template. Please check and verify the name of the Data View");
                            return;
                        }

                        if (dataViewScrollViewer == null)
                        {
                            MessageBox.Show("The Select Data View could not be found on this Template");
                            return;
                        }

                        // A C# string switch compares ordinally and with case, so the action text
                        // must match these labels exactly. The data grid handlers below use
                        // ToUpper instead.
                        switch (Action.Action) {
                            case("Scroll DataView To First"):                              
                                // Only the exact text "Horizontal" takes the horizontal branch.
                                // Any other Orientation value, null included, scrolls vertically.
                                if (dataViewItem.Orientation == "Horizontal") {
                                    dataViewItem.IsScrollHReversed = false;
                                    dataViewScrollViewer.ScrollToLeftEnd();
                                }
                                else {
                                    dataViewItem.IsScrollVReversed = false;
                                    dataViewScrollViewer.ScrollToTop();
                                }
                                break;
                            case ("Scroll DataView To Next"):
                                dataViewItem.IsScrollHReversed = false;
                                dataViewItem.IsScrollVReversed = false;
                                // Next and Previous pass the same maximum offsets to
                                // ScrollToPosition. They differ only in the reversed flags set on
                                // dataViewItem just before the call, and ScrollToPosition receives
                                // those flags through dataViewItem.
                                this.ScrollToPosition(dataViewScrollViewer.ExtentWidth - dataViewScrollViewer.ViewportWidth, dataViewScrollViewer.ExtentHeight - dataViewScrollViewer.ViewportHeight, (ListBox)dataViewControl, dataViewItem);
                                break;
                            case ("Scroll DataView To Previous"):
                                dataViewItem.IsScrollHReversed = true;
                                dataViewItem.IsScrollVReversed = true;
                                this.ScrollToPosition(dataViewScrollViewer.ExtentWidth - dataViewScrollViewer.ViewportWidth, dataViewScrollViewer.ExtentHeight - dataViewScrollViewer.ViewportHeight, (ListBox)dataViewControl, dataViewItem);
                                break;
                            case ("Scroll DataView To Last"):                               
                                if (dataViewItem.Orientation == "Horizontal") {
                                    dataViewItem.IsScrollHReversed = true;
                                    dataViewScrollViewer.ScrollToRightEnd();
                                }
                                else {
                                    dataViewItem.IsScrollVReversed = true;
                                    dataViewScrollViewer.ScrollToBottom();
                                }
                                break;
                            case ("Select DataView First"):                      
                                if (dataView.Items.Count > 0) dataView.SelectedIndex = 0;
                                break;
                            case ("Select DataView Next"):
                                // With nothing selected SelectedIndex is -1, so Next selects index
                                // 0 when the list has any items. On the last row the guard fails
                                // and the selection stays put.
                                int currIndex = dataView.SelectedIndex;
                                if (dataView.Items.Count > currIndex + 1) dataView.SelectedIndex = currIndex + 1;
                                break;
                            case ("Select DataView Previous"):
                                int prevIndex = dataView.SelectedIndex;
                                // From index 0, or from -1 when nothing is selected, the guard
                                // fails and the selection does not move.
                                if (dataView.Items.Count > 0 && prevIndex > 0) dataView.SelectedIndex = prevIndex - 1;
                                break;
                            case ("Select DataView Last"):
                                if (dataView.Items.Count > 0) dataView.SelectedIndex = dataView.Items.Count - 1;
                                break;
                            case ("Select DataView Index"):
                                // The place and the offset come from parameters 1 and 2 and are
                                // added together as a zero-based index. A place of 3 with an
                                // offset of -1 selects index 2, and a negative sum is ignored.
                                // With fewer than three parameters nothing happens.
                                if (Action.Parameters.Count >= 3) {
                                    Int32 thisPlace = Convert.ToInt32(Action.Parameters[1].Split(';')[1]);
                                    Int32 offSet = Convert.ToInt32(Action.Parameters[2].Split(';')[1]);
                                    if (thisPlace + offSet >= 0 && thisPlace + offSet <= dataView.Items.Count) dataView.SelectedIndex = (thisPlace + offSet);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects every row, or clears the selection, in each exact-type ListBox named by the
        /// first parameter. Any other action text is ignored.
        /// </summary>
        private void mSelectDataViewRows(string WindowID, QTPMacroAction Action) {
            string selectedControlID = Action.Parameters[0];
            string ControlID = selectedControlID.Split(';')[1];
            List<QTPControl> dataViews = this.FindQTPControlsByName(ControlID);
            foreach (QTPControl dataViewItem in dataViews) {
                List<FrameworkElement> dataViewControls = this.MainApp.FindElementByName(dataViewItem.Name);
                if (dataViewControls == null) {
                    return;
                }
                foreach (var dataViewControl in dataViewControls) {
                    if (dataViewControl.GetType() == typeof(ListBox)) {
                        ListBox dataView = dataViewControl as ListBox;
                        switch (Action.Action) {
                            case("Select All DataView Rows"):
                                // In WPF, SelectAll throws InvalidOperationException when the
                                // ListBox SelectionMode is Single.
                                dataView.SelectAll();
                                break;

                            case ("Select No DataView Rows"):
                                dataView.SelectedItem = null;
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Window Functions

        /// <summary>
        /// CurrentWindow serves only as a gate: with no template or no template controls the result
        /// is an empty list. Otherwise the result is the by-name lookup, which takes no window
        /// argument.
        /// </summary>
        private List<QTPControl> FindProgramWindow(QTPWindow CurrentWindow, string ProgramWindowName) {
            if (CurrentWindow.QTPTemplate == null || CurrentWindow.QTPTemplate.QTPControls == null) return new List<QTPControl>();
            return this.FindQTPControlsByName(ProgramWindowName);
        }
      

        #endregion

        #region Program Functions

        /// <summary>
        /// The second parameter's value names the control that marks where the program window goes.
        /// ControlID is not read here.
        /// </summary>
        private void mMoveProgram(QTPMacroAction Action, string WindowID, string ControlID) {
            MoveProgram(this.GetTargetProgram(Action), Action.Parameters[1].Split(';')[1], WindowID);
        }

        private void mOpenProgram(QTPMacroAction Action) {
            QTPProgram thisProgram = this.GetTargetProgram(Action);
            OpenProgram(thisProgram);
        }

        private void mActivateProgram(QTPMacroAction Action) {
            QTPProgram thisProgram = this.GetTargetProgram(Action);
            ActivateProgram(thisProgram);
        }

        private void mCloseProgram(QTPMacroAction Action) {
            QTPProgram thisProgram = this.GetTargetProgram(Action);
            CloseProgram(thisProgram);
        }

        private void mMaximizeProgram(QTPMacroAction Action) {
            QTPProgram thisProgram = this.GetTargetProgram(Action);           
            MaximizeProgram(thisProgram);
        }

        private void mMinimizeProgram(QTPMacroAction Action) {
            QTPProgram thisProgram = this.GetTargetProgram(Action);
            MinimizeProgram(thisProgram);
        }

        /// <summary>
        /// Moves and resizes an external program's top window onto the rectangle of a template
        /// control. The control is looked up by name, and the monitor number comes from the first
        /// window that yields a match: the current window, then its owned windows, then its owner's
        /// owned windows. The window handle is resolved from ProgramHandle, from the process name,
        /// or for keystroke programs from KSTempFilePath. The final position is scaled by the main
        /// window's DPI transform.
        /// </summary>
        private void MoveProgram(QTPProgram thisProgram, string ProgramWindowName, string WindowID) {
            Int32 thisMonitorNumber = 999;
            Process thisProcess = null;
            QTPWindow CurrentWindow = this.FindQTPWindowByTag(WindowID);
            if (CurrentWindow == null) {
                this.ShowMessage("Error Finding Window");
                return;
            }
            // An empty result here means the current window has no template or no match, and the
            // owned-window search below runs.
            List<QTPControl> controlList = this.FindProgramWindow(CurrentWindow, ProgramWindowName);
            if (controlList == null || controlList.Count == 0) {
                // The by-name lookup ignores ownedWindow, so the loop stops at the first owned
                // window once the lookup returns anything, and the monitor is taken from that
                // window. With no owned windows thisMonitorNumber stays at 999.
                foreach (QTPWindow ownedWindow in CurrentWindow.OwnedWindows) {
                    controlList = this.FindQTPControlsByName(ProgramWindowName);
                    if (controlList != null && controlList.Count > 0) {
                        thisMonitorNumber = ownedWindow.DefaultMonitor;
                        Double thisWidth = ownedWindow.CanvasWidthX;
                        Double thisHeight = ownedWindow.CanvasHeightX;
                        break;
                    }
                }

                QTPWindow ownerWindow = CurrentWindow.Owner as QTPWindow;
                // The owner's windows are searched only when the owned windows found nothing.
                // Without an owner that has template controls, the move then ends here with no
                // message.
                if (controlList == null || controlList.Count == 0) {
                    if (ownerWindow == null || ownerWindow.QTPTemplate == null || ownerWindow.QTPTemplate.QTPControls == null || ownerWindow.QTPTemplate.QTPControls.Count == 0) return;
                    controlList = this.FindQTPControlsByName(ProgramWindowName);
                    foreach (QTPWindow ownedWindow in CurrentWindow.Owner.OwnedWindows) {
                        controlList = this.FindQTPControlsByName(ProgramWindowName);
                        if (controlList != null && controlList.Count > 0) {
                            thisMonitorNumber = ownedWindow.DefaultMonitor;
                            Double thisWidth = ownedWindow.CanvasWidthX;
                            Double thisHeight = ownedWindow.CanvasHeightX;
                            break;
                        }
                    }
                }
            }
            else {
                // The control was found through the current window's own template, so that
                // window's DefaultMonitor is used.
                thisMonitorNumber = CurrentWindow.DefaultMonitor;
                Double thisWidth = CurrentWindow.CanvasWidthX;
                Double thisHeight = CurrentWindow.CanvasHeightX;
            }
            if (controlList == null || controlList.Count == 0) {
                this.ShowMessage("Error finding Program Window Control");
                return;
            }

            // Only the first match is used when several controls share the name.
            QTPControl thisItem = controlList[0];
            if (thisProgram == null) return;

            // A stored handle other than null, "" or "0" takes precedence. The name lookup is used
            // only when there is no handle and UseExistingProcess is set. When neither applies,
            // thisProcess stays null.
            if (thisProgram.ProgramHandle != null && thisProgram.ProgramHandle != "" && thisProgram.ProgramHandle != "0") {
                thisProcess = this.GetProcessByHandle(thisProgram);
            }
            else if (thisProgram.UseExistingProcess) {
                thisProcess = this.GetProcessByName(thisProgram.ProcessName);
            }

            // The EXE names are compared in upper case, so "keystrok.exe" is exempt too. Keystroke
            // programs may have no process, and their handle comes from the temp file below.
            if (thisProgram.EXE.ToUpper() != "WINSTROK.EXE" && thisProgram.EXE.ToUpper() != "KEYSTROK.EXE" && thisProcess == null) {
                MessageBox.Show("Error with target process");
                return;
            }

            if (thisItem == null) {
                MessageBox.Show("No Target");
                return;
            }

            // A new IntPtr is zero, so TopWindow stays zero unless one of the branches below
            // assigns it.
            IntPtr TopWindow = new IntPtr();
            if (thisProgram.EXE.ToUpper() != "WINSTROK.EXE" && thisProgram.EXE.ToUpper() != "KEYSTROK.EXE") {
                TopWindow = thisProcess.MainWindowHandle;
            }
            else {
                // Keystroke programs have no tracked process. Their window handle is read as a
                // decimal integer from the first line of KSTempFilePath. An empty file gives a
                // null line, which Convert.ToInt32 turns into 0, so the zero-handle check below
                // ends the move. Text that is not a number throws FormatException out of this
                // method, after the file is closed.
                if (File.Exists(thisProgram.KSTempFilePath)) {
                    StreamReader mStream = new StreamReader(thisProgram.KSTempFilePath);
                    string mHandleText = mStream.ReadLine();
                    mStream.Close();
                    mStream.Dispose();
                    TopWindow = new IntPtr(Convert.ToInt32(mHandleText));
                }
                else
                {
                    this.ShowMessage("Error Finding Keystroke Temp File" + Environment.NewLine + "Make sure this parameter is set in the Program Editor");
                }
            }

            // The window is restored and brought to the foreground before the monitor is checked,
            // so an invalid monitor still leaves it shown and focused, just not moved.
            if (TopWindow == (IntPtr)0) return;
            ShowWindow(TopWindow, 9);
            SetForegroundWindow(TopWindow);            
            // Valid monitor numbers run from 1 to the number of screens. With two screens, 0, 3
            // and the 999 default are all rejected.
            if (thisMonitorNumber < 1 || thisMonitorNumber > System.Windows.Forms.Screen.AllScreens.Length) {
                MessageBox.Show("Invalid Monitor : " + thisMonitorNumber); 
                return;
            }
            Double thisScaleWidth = 1;
            Double thisScaleHeight = 1;
            try {
                // TransformToDevice maps WPF device-independent units to pixels. M11 and M22 are
                // 1.25 at 120 DPI. If the lookup throws, both scales stay at 1 and the move goes
                // on after the message.
                Matrix m = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                thisScaleWidth = m.M11;
                thisScaleHeight = m.M22;
            }
            catch (Exception ex) {
                this.ShowMessage("Error Determining DPI Settings" + Environment.NewLine + ex.Message.ToString());
            }

            // Monitor numbers are 1-based, so DefaultMonitor 1 is AllScreens[0]. thisMonitorNumber
            // stays 999 only when no branch above assigned it, and the range check above then
            // ends the move.
            var thisMonitor = System.Windows.Forms.Screen.AllScreens[thisMonitorNumber - 1];
            // X is the scale times (Left + ParentLeft) times ParentWindowWidthX, plus
            // ParentWindowLeft truncated to an integer and then scaled. With Left 100, ParentLeft
            // 20, ParentWindowWidthX 1.5, ParentWindowLeft 1920 and a scale of 1.25, that is 225 +
            // 2400 = 2625. Width is Width × ParentWindowWidthX × scale, and Y and height work the
            // same way. The result is truncated to Int32.
            SetWindowPos(TopWindow, 0
                                , (Int32)(thisScaleWidth * ((thisItem.Left + thisItem.ParentLeft) * thisItem.ParentWindowWidthX) + (Int32)thisItem.ParentWindowLeft * thisScaleWidth)
                                , (Int32)(thisScaleHeight * ((thisItem.Top + thisItem.ParentTop) * thisItem.ParentWindowHeightX) + (Int32)thisItem.ParentWindowTop * thisScaleHeight)
                                , (Int32)(thisScaleWidth * (thisItem.Width * thisItem.ParentWindowWidthX))
                                , (Int32)(thisScaleHeight * (thisItem.Height * thisItem.ParentWindowHeightX))
                                , SWP_SHOWWINDOW);
        }

        /// <summary>
        /// Starts a program unless it is already running. A responding process at the stored handle
        /// returns at once. A responding process found by name is adopted. Otherwise a new process
        /// is started and, when the window is shown, its main-window handle is polled for. On
        /// success the program is added to Programs.
        /// </summary>
        private void OpenProgram(QTPProgram TargetProgram) {
            Process thisProcess = null;

            if (TargetProgram == null) {
                return;
            }

            // An empty ProgramHandle passes this check and is handed to GetProcessByHandle. A
            // process that is found but not responding falls through and is reused for the start
            // below.
            if (TargetProgram.ProgramHandle != null && TargetProgram.ProgramHandle != "0") {
                thisProcess = this.GetProcessByHandle(TargetProgram);
                if (thisProcess != null && thisProcess.Responding) {
                    return;
                }
            }

            // An existing process found by process name is adopted instead of starting a copy. Its handle
            // is recorded, it joins Programs, and it is brought forward.
            if (TargetProgram.UseExistingProcess && TargetProgram.ProcessName != "") {
                thisProcess = this.GetProcessByName(TargetProgram.ProcessName);
                if (thisProcess != null && thisProcess.Responding) {
                    // Programs is created on first use here and at the normal start below.
                    if (Programs == null) Programs = new List<QTPProgram>();
                    TargetProgram.ProgramHandle = thisProcess.MainWindowHandle.ToString();
                    Programs.Add(TargetProgram);
                    this.ActivateProgram(TargetProgram);
                    return;
                }
            }

            // A Process object found above but not responding is reused here, with its StartInfo
            // overwritten.
            if (thisProcess == null) {
                thisProcess = new Process();
            }

            Int32 SearchCount;
            try {
                thisProcess.StartInfo.UseShellExecute = true;
                // FileName is Path and EXE joined with a backslash, so a Path that already ends in
                // "\" gives a doubled separator. UseShellExecute lets the shell resolve the file
                // and apply the WindowStyle.
                thisProcess.StartInfo.FileName = TargetProgram.Path + "\\" + TargetProgram.EXE;
                thisProcess.StartInfo.WorkingDirectory = TargetProgram.Path;
                thisProcess.StartInfo.Arguments = TargetProgram.Switches;
                if (TargetProgram.StartMaximized) {
                    thisProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                }
                else {
                    thisProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                }
                // When ShowWindow is false, Hidden overrides the maximized or normal style chosen
                // above and no handle is polled for.
                if (!TargetProgram.ShowWindow) {
                    thisProcess.StartInfo.CreateNoWindow = true;
                    thisProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                thisProcess.Start();
                if (TargetProgram.ShowWindow) {
                    // Polls up to 1000 times at 100 ms, so for at most about 100 seconds, blocking
                    // the calling thread. The loop stops at the first non-zero MainWindowHandle,
                    // which is then stored as its decimal text.
                    for (SearchCount = 0; SearchCount < 1000; SearchCount++) {
                        System.Threading.Thread.Sleep(100);
                        thisProcess.Refresh();
                        if (thisProcess.MainWindowHandle != (IntPtr)0) {
                            TargetProgram.ProgramHandle = thisProcess.MainWindowHandle.ToString();
                            break;
                        }
                    }

                    // Only a null or "0" ProgramHandle counts as failure. In that case the program
                    // is not added to Programs.
                    if ((TargetProgram.ProgramHandle == null || TargetProgram.ProgramHandle == "0") && TargetProgram.ShowWindow) {
                        this.ShowMessage("There was an error Identifying the Target Process, try increasing the Idle Wait Time");
                        return;
                    }
                }
                // Each successful start adds another entry. The list is not checked for an entry
                // for the same program.
                if (Programs == null) Programs = new List<QTPProgram>();
                Programs.Add(TargetProgram);

                // WaitForExit with no timeout blocks the calling thread until the started program
                // exits.
                if (TargetProgram.WaitForExit) {
                    thisProcess.WaitForExit();
                }
            }
            catch (Exception ex) {
                // Any exception from the setup, the start or the polling is shown in a message
                // box, and Programs is left as it was.
                MessageBox.Show("Program Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Falls back to a process-name lookup only for programs marked UseExistingProcess. If neither
        /// lookup finds a process, the program is started only when StartOnActivation is set.
        /// </summary>
        private void ActivateProgram(QTPProgram TargetProgram) {
            Process thisProcess = null;

            // A null or "0" handle skips every lookup, and the program is only started when
            // StartOnActivation is set.
            if (TargetProgram.ProgramHandle != null && TargetProgram.ProgramHandle != "0") {
                thisProcess = this.GetProcessByHandle(TargetProgram);
                if (thisProcess == null && TargetProgram.UseExistingProcess) {
                    thisProcess = this.GetProcessByName(TargetProgram.ProcessName);
                }
                if (thisProcess != null) {
                    // ShowWindow with 9 and SetForegroundWindow both act on the process's current
                    // MainWindowHandle, not on the stored handle text.
                    ShowWindow(thisProcess.MainWindowHandle, 9);
                    SetForegroundWindow(thisProcess.MainWindowHandle);
                    return;
                }
            }
            if (TargetProgram.StartOnActivation) {
                this.OpenProgram(TargetProgram);
            }
        }

        /// <summary>
        /// Asks the program's main window to close, using the same handle-then-name lookup as
        /// ActivateProgram. Nothing happens when the handle is null or "0" or no process is found.
        /// </summary>
        private void CloseProgram(QTPProgram TargetProgram) {
            Process thisProcess = null;

            if (TargetProgram.ProgramHandle != null && TargetProgram.ProgramHandle != "0") {
                thisProcess = this.GetProcessByHandle(TargetProgram);
                if (thisProcess == null && TargetProgram.UseExistingProcess) {
                    thisProcess = this.GetProcessByName(TargetProgram.ProcessName);
                }
                if (thisProcess != null) {
                    // CloseMainWindow only posts a close request to the main window, and the
                    // program may refuse it. Close and Dispose then release this Process object
                    // without waiting for the program to exit or killing it.
                    thisProcess.CloseMainWindow();
                    thisProcess.Close();
                    thisProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends ShowWindow with 6 to the program's window. Normal programs use the
        /// handle-then-name lookup and do nothing silently when no process is found. Keystroke
        /// programs read the handle from KSTempFilePath.
        /// </summary>
        private void MinimizeProgram(QTPProgram TargetProgram) {
            IntPtr TopWindow = new IntPtr();
            if (TargetProgram.EXE.ToUpper() != "WINSTROK.EXE" && TargetProgram.EXE.ToUpper() != "KEYSTROK.EXE") {
                Process thisProcess = null;

                if (TargetProgram.ProgramHandle != null && TargetProgram.ProgramHandle != "0") {
                    thisProcess = this.GetProcessByHandle(TargetProgram);
                    if (thisProcess == null && TargetProgram.UseExistingProcess) {
                        thisProcess = this.GetProcessByName(TargetProgram.ProcessName);
                    }
                    if (thisProcess != null) {
                        ShowWindow(thisProcess.MainWindowHandle, 6);
                        return;
                    }
                }
            }
            else {
                if (File.Exists(TargetProgram.KSTempFilePath)) {
                    // The handle is read the same way as in MoveProgram. An empty file gives 0,
                    // and here ShowWindow is still called with that zero handle.
                    StreamReader mStream = new StreamReader(TargetProgram.KSTempFilePath);
                    string mHandleText = mStream.ReadLine();
                    mStream.Close();
                    mStream.Dispose();
                    TopWindow = new IntPtr(Convert.ToInt32(mHandleText));
                    ShowWindow(TopWindow, 6);
                    return;
                }
                else {
                    this.ShowMessage("Error Finding Keystroke Temp File" + Environment.NewLine + "Make sure this parameter is set in the Program Editor");
                }
            }
        }

        /// <summary>
        /// Works like MinimizeProgram but passes 3 to ShowWindow. A missing temp file shows a
        /// message, and a missing process does nothing.
        /// </summary>
        private void MaximizeProgram(QTPProgram TargetProgram) {
            IntPtr TopWindow = new IntPtr();
            if (TargetProgram.EXE.ToUpper() != "WINSTROK.EXE" && TargetProgram.EXE.ToUpper() != "KEYSTROK.EXE") {
                Process thisProcess = null;

                if (TargetProgram.ProgramHandle != null && TargetProgram.ProgramHandle != "0") {
                    thisProcess = this.GetProcessByHandle(TargetProgram);
                    if (thisProcess == null && TargetProgram.UseExistingProcess) {
                        thisProcess = this.GetProcessByName(TargetProgram.ProcessName);
                    }
                    if (thisProcess != null) {
                        ShowWindow(thisProcess.MainWindowHandle, 3);
                        return;
                    }
                }
            }
            else {
                if (File.Exists(TargetProgram.KSTempFilePath)) {
                    StreamReader mStream = new StreamReader(TargetProgram.KSTempFilePath);
                    string mHandleText = mStream.ReadLine();
                    mStream.Close();
                    mStream.Dispose();
                    TopWindow = new IntPtr(Convert.ToInt32(mHandleText));
                    ShowWindow(TopWindow, 3);
                    return;
                }
                else {
                    this.ShowMessage("Error Finding Keystroke Temp File" + Environment.NewLine + "Make sure this parameter is set in the Program Editor");
                }
            }

        }

        /// <summary>
        /// Builds thisActiveProgram from exactly five parameters, taking the value after ';' from
        /// each. Parameter 0 is text, parameters 1 to 3 are booleans, and parameter 4 is text. Any
        /// other count shows an error and keeps the current value.
        /// </summary>
        private void mSetActiveProgram(QTPMacroAction Action) {
            if (Action == null || Action.Parameters == null || Action.Parameters.Count != 5) {
                this.ShowMessage("Error setting default program");
                return;
            }
            try {
                // Convert.ToBoolean accepts "True" and "False" in any letter case. Other text
                // throws FormatException, and a value with no ';' throws IndexOutOfRangeException.
                this.thisActiveProgram = new ActiveProgram(Action.Parameters[0].ToString().Split(';')[1],
                                                           Convert.ToBoolean(Action.Parameters[1].ToString().Split(';')[1]),
                                                           Convert.ToBoolean(Action.Parameters[2].ToString().Split(';')[1]),
                                                           Convert.ToBoolean(Action.Parameters[3].ToString().Split(';')[1]),
                                                           Action.Parameters[4].ToString().Split(';')[1]);
            }
            catch {
                // On any parse failure the active program is cleared rather than left at its
                // previous value.
                this.ShowMessage("Error setting default program");
                this.thisActiveProgram = null;
            }
        }

        /// <summary>
        /// Clears the active program. The action argument is not read.
        /// </summary>
        private void mClearActiveProgram(QTPMacroAction Action) {
            this.thisActiveProgram = null;
        }

        #endregion

        #region Data Grid Functions

        /// <summary>
        /// Changes the selected row of every DataGrid, wrapped in a Border, whose control name
        /// comes from the first parameter. It searches the template window and each of its owned
        /// windows, but only windows whose template has controls.
        /// </summary>
        private void mSelectRow(QTPMacroAction Action, string WindowID, string ControlID) {
            QTPWindow QTPTemplateWindow = this.FindQTPWindowByTag(WindowID);
            if (QTPTemplateWindow == null) return;
            List<QTPWindow> QTPWindows = new List<QTPWindow>();
            QTPWindows.Add(QTPTemplateWindow);
            if ( QTPTemplateWindow.OwnedWindows != null && QTPTemplateWindow.OwnedWindows.Count > 0)
            {
                foreach(Window window in QTPTemplateWindow.OwnedWindows)
                {
                     // The cast throws InvalidCastException if an owned window is not a QTPWindow.
                     QTPWindows.Add((QTPWindow) window);
                }
            }
            foreach (QTPWindow currentWindow in QTPWindows)
            {
                if (currentWindow.QTPTemplate != null && currentWindow.QTPTemplate.QTPControls != null && currentWindow.QTPTemplate.QTPControls.Count > 0)
                {
                    // The name lookup does not depend on currentWindow, so it gives the same list
                    // for each window. Only the element search below is scoped to the window.
                    string SelectedControlID = Action.Parameters[0];
                    string ControlID2 = SelectedControlID.Split(';')[1];
                    List<QTPControl> DataGridCustomControls = this.FindQTPControlsByName(ControlID2);
                    foreach (var DataGridCustomControl in DataGridCustomControls)
                    {
                        List<FrameworkElement> DataGridControls = currentWindow.FindElementByName(DataGridCustomControl.Name);
                        foreach (var control in DataGridControls)
                        {
                            // The Custom Control is a Border Control that contain the actual DataGrid
                            if (control.GetType() == typeof(Border))
                            {
                                Border DataGridBorder = (Border)control;
                                FrameworkElement DataGridFrameworkElement = (FrameworkElement)DataGridBorder.Child;
                                if (DataGridFrameworkElement.GetType() == typeof(System.Windows.Controls.DataGrid))
                                {
                                    DataGrid thisDataGrid = DataGridFrameworkElement as System.Windows.Controls.DataGrid;
                                    // Matching is case-insensitive because the action text is
                                    // upper-cased first.
                                    switch (Action.Action.ToUpper())
                                    {
                                        case "SELECT FIRST ROW":
                                            // On an empty grid, index 0 does not exist and no row
                                            // ends up selected.
                                            thisDataGrid.SelectedIndex = 0;
                                            break;

                                        case "SELECT NEXT ROW":
                                            if (thisDataGrid.SelectedIndex >= thisDataGrid.Items.Count) break;
                                            thisDataGrid.SelectedIndex = thisDataGrid.SelectedIndex + 1;
                                            break;

                                        case "SELECT PREVIOUS ROW":
                                            if (thisDataGrid.SelectedIndex <= 0) break;
                                            thisDataGrid.SelectedIndex = thisDataGrid.SelectedIndex - 1;
                                            break;

                                        case "SELECT LAST ROW":
                                            // On an empty grid Count - 1 is -1, which clears the
                                            // selection.
                                            thisDataGrid.SelectedIndex = thisDataGrid.Items.Count - 1;
                                            break;

                                        case "SELECT ROW NUMBER":
                                            Double xValue = Convert.ToDouble(this.ConvertSourceControl(Action.Parameters[1].Split(';')[1])[0]);
                                            xValue = xValue + Convert.ToDouble(Action.Parameters[2].Split(';')[1]);
                                            thisDataGrid.SelectedIndex = (Int32)xValue - 1;
                                            if (thisDataGrid.SelectedIndex - (xValue - 1) == -1) thisDataGrid.SelectedIndex = -1;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls each matching DataGrid so that a chosen row comes into view, without changing
        /// the selection. Only the window found by WindowID gates the search, and that window must
        /// have template controls.
        /// </summary>
        private void mScrollToRow(QTPMacroAction Action, string WindowID, string ControlID) {
            QTPWindow CurrentWindow = this.FindQTPWindowByTag(WindowID);
            if (CurrentWindow == null) return;
            if (CurrentWindow.QTPTemplate != null && CurrentWindow.QTPTemplate.QTPControls != null && CurrentWindow.QTPTemplate.QTPControls.Count > 0)
            {
                string SelectedControlID = Action.Parameters[0];
                string ControlID2 = SelectedControlID.Split(';')[1];
                List<QTPControl> DataGridCustomControls = this.FindQTPControlsByName(ControlID2);
                foreach (var DataGridCustomControl in DataGridCustomControls)
                {
                    // The elements are looked up on this main window, not on CurrentWindow, unlike
                    // mSelectRow, which searches each window it collected.
                    List<FrameworkElement> DataGridControls = this.FindElementByName(DataGridCustomControl.Name);
                    foreach (var control in DataGridControls)
                    {
                        // The Custom Control is a Border Control that contain the actual DataGrid
                        if (control.GetType() == typeof(Border))
                        {
                            Border DataGridBorder = (Border)control;
                            FrameworkElement DataGridFrameworkElement = (FrameworkElement)DataGridBorder.Child;
                            if (DataGridFrameworkElement.GetType() == typeof(System.Windows.Controls.DataGrid))
                            {
                                DataGrid thisDataGrid = DataGridFrameworkElement as System.Windows.Controls.DataGrid;
                                // Empty grids are skipped so that the Items indexing in every case
                                // below stays in range.
                                if (thisDataGrid.Items == null || thisDataGrid.Items.Count == 0) continue;
                                switch (Action.Action.ToUpper())
                                {
                                    case "SCROLL TO FIRST ROW":
                                        thisDataGrid.ScrollIntoView(thisDataGrid.Items[0]);
                                        break;

                                    case "SCROLL TO NEXT ROW":
                                        // With no selection SelectedIndex is -1, so Next brings
                                        // row 0 into view. On the last row it does nothing.
                                        if (thisDataGrid.SelectedIndex + 1 >= thisDataGrid.Items.Count) break;
                                        thisDataGrid.ScrollIntoView(thisDataGrid.Items[thisDataGrid.SelectedIndex + 1]);
                                        break;

                                    case "SCROLL TO PREVIOUS ROW":
                                        if (thisDataGrid.SelectedIndex <= 0) break;
                                        thisDataGrid.ScrollIntoView(thisDataGrid.Items[thisDataGrid.SelectedIndex - 1]);
                                        break;

                                    case "SCROLL TO LAST ROW":
                                        thisDataGrid.ScrollIntoView(thisDataGrid.Items[thisDataGrid.Items.Count - 1]);
                                        break;

                                    case "SCROLL TO SELECTED ROW":
                                        // With no selected item there is nothing to bring into
                                        // view, and the guard keeps the -1 index from being used.
                                        if (thisDataGrid.SelectedItems.Count <= 0) break;
                                        thisDataGrid.ScrollIntoView(thisDataGrid.Items[thisDataGrid.SelectedIndex]);
                                        break;

                                    case "SCROLL TO ROW NUMBER":
                                        // This uses the same 1-based row number as mSelectRow, but
                                        // the index is range-checked here. Row 5 on a grid of
                                        // three items gives index 4 and is ignored.
                                        Double xValue = Convert.ToDouble(this.ConvertSourceControl(Action.Parameters[1].Split(';')[1])[0]);
                                        xValue = xValue + Convert.ToDouble(Action.Parameters[2].Split(';')[1]);
                                        if((Int32) xValue - 1 >= 0 && thisDataGrid.Items.Count > (Int32) xValue - 1) thisDataGrid.ScrollIntoView(thisDataGrid.Items[(Int32)xValue - 1]);
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region DataSource Functions

        /// <summary>
        /// Opens the data source descriptor on every call, then returns the cached FolderDataSource
        /// whose Name equals the descriptor's FileName. When there is none, it builds one from
        /// Parameter1 and Parameter2 and caches it. Repeat calls for one descriptor share one
        /// instance.
        /// </summary>
        private FolderDataSource GetFolderDataSource(string FileName) {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null) {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            FolderDataSource thisFDS = null;
            if (FolderDataSources != null) {
                // The cache key is the FileName stored in the descriptor, not the FileName
                // argument.
                thisFDS = FolderDataSources.Find(fds => fds.Name == thisGDS.FileName);
            }
            if (thisFDS == null) {
                thisFDS = new FolderDataSource(thisGDS.Parameter1, thisGDS.Parameter2);
                thisFDS.Name = thisGDS.FileName;
                if (FolderDataSources == null) FolderDataSources = new List<FolderDataSource>();
                FolderDataSources.Add(thisFDS);
            }

            return thisFDS;
        }

        /// <summary>
        /// Same cache-or-create pattern as GetFolderDataSource. A new CSVDataSource takes its
        /// source from Parameter1, plus the header flag and the column header and type settings.
        /// </summary>
        private CSVDataSource GetCSVDataSource(string FileName) {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null) {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            CSVDataSource thisCSVDS = null;
            if (CSVDataSources != null) {
                thisCSVDS = CSVDataSources.Find(cds => cds.Name == thisGDS.FileName);
            }
            if (thisCSVDS == null) {
                thisCSVDS = new CSVDataSource(thisGDS.Parameter1, thisGDS.HasColumnHeaders, thisGDS.CSVColumnHeader, thisGDS.CSVColumnType);
                thisCSVDS.Name = thisGDS.FileName;
                if (CSVDataSources == null) CSVDataSources = new List<CSVDataSource>();
                CSVDataSources.Add(thisCSVDS);
            }

            return thisCSVDS;
        }

        /// <summary>
        /// Same cache-or-create pattern, keyed on the descriptor's FileName. New ports are built
        /// with MainApp and the two parameters. An existing port is refilled from file only when
        /// RefreshDataSource is true.
        /// </summary>
        private KSDataPort GetKSDPDataSource(string FileName, Boolean RefreshDataSource) {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null) {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            KSDataPort thisKSDP = null;
            if (KSDataPortDataSources != null && KSDataPortDataSources.Count > 0) {
                thisKSDP = (KSDataPortDataSources.Find(ksdp => ksdp.Name == thisGDS.FileName));
            }
            if (thisKSDP == null) {
                thisKSDP = new KSDataPort(this.MainApp, thisGDS.Parameter1, thisGDS.Parameter2);
                thisKSDP.Name = thisGDS.FileName;
                if (KSDataPortDataSources == null) KSDataPortDataSources = new List<KSDataPort>();
                KSDataPortDataSources.Add(thisKSDP);

                // The handlers are attached only when a port is created, so each cached port
                // carries one subscription however many times it is fetched.
                thisKSDP.CheckPointChanged += thisKSDataPort_CheckPointChanged;
                thisKSDP.LineItemChanged += thisKSDataPort_LineItemChanged;
            }
            else {
                // A freshly created port is not refilled here. Only a cached port is refilled from
                // file.
                if (RefreshDataSource) thisKSDP.FillDataPortFromFile(true);
            }

            return thisKSDP;
        }

        #endregion

        /// <summary>
        /// Converts each value through ConvertSourceControl and keeps only its first result under
        /// the same key. Keys whose conversion returns an empty list are dropped, so the result can
        /// have fewer entries than the input.
        /// </summary>
        public Dictionary<string, string> ProcessSourceControlBuilderParameters(Dictionary<string, string> sourceValues)
        {
            Dictionary<string, string> processedValues = new Dictionary<string, string>();
            foreach (var item in sourceValues)
            {
                List<string> TempValues = ConvertSourceControl(item.Value);
                if (TempValues.Count > 0) { processedValues.Add(item.Key, TempValues[0]); };
            }
            return processedValues;
        }

    }
}
#pragma warning restore 1591
