/*
 * Dispatches macro actions to data sources, finds the programs, processes and controls that macros
 * target, and turns data source events into macro runs. Each action handler reads a data source
 * key from its first parameter and looks the source up. If the source is missing it shows a
 * message and stops; otherwise it switches on the action text and calls one method on the source.
 * Program lookup tries the loaded Programs list first, then a file on disk, and finally prefers
 * the list's own instance when one has the same file name. The event handlers search the main
 * window's template, then every owned window's template, for generic data sources whose file name
 * matches the sender. They pass the macros bound to the named event to RunMacros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using SystemPIC = System.Drawing;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml.Serialization;


using RalteVia;
using RalteVia.DataSources;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        /// <summary>
        /// Handles folder data source actions. Parameters[0] carries the source key as the text
        /// after its first semicolon, so for "A;B;C" the key is "B". A parameter without a
        /// semicolon makes Split(';')[1] throw IndexOutOfRangeException. The lookup and the
        /// missing-source message happen before the action is checked, so an unrecognised action
        /// still reports a missing source and otherwise does nothing.
        /// </summary>
        private void mFolderDataSourceAction(QTPMacroAction Action, String WindowID, String ControlID)
        {
            if (Action == null ||
                Action.Parameters == null ||
                Action.Parameters.Count == 0 )
                return;

            FolderDataSource QTPFolderDS = GetFolderDataSource(Action.Parameters[0].Split(';')[1]);
            if (QTPFolderDS == null)
            {
                // The message names the key that failed; for the parameter "A;B;C" it reads
                // "Cannot open Data Source : B".
                ShowMessage("Cannot open Data Source : " + Action.Parameters[0].Split(';')[1]);
                return;
            }

            // Action names must match exactly, including case; any other text falls through the
            // switch with no effect.
            switch (Action.Action)
            {
                case "Select First Item":
                    QTPFolderDS.SetFirstIndex();
                    break;

                case "Select Previous Item":
                    QTPFolderDS.DecrementIndex();
                    break;

                case "Select Next Item":
                    QTPFolderDS.IncrementIndex();
                    break;

                case "Select Last Item":
                    QTPFolderDS.SetLastIndex();
                    break;

                case "Select Random Item":
                    QTPFolderDS.RandomIndex();
                    break;

                case "Refresh DataSource":
                    // Refresh receives the same key that was used for the lookup, while the CSV
                    // source's refresh below takes no argument.
                    QTPFolderDS.RefreshDataSource(Action.Parameters[0].Split(';')[1]);
                    break;
            }
        }
        /// <summary>
        /// Follows the same steps as the folder handler, applied to a CSV data source found by the
        /// key in Parameters[0].
        /// </summary>
        private void mCSVDataSourceAction(QTPMacroAction Action, String WindowID, String ControlID)
        {
            if (Action == null ||
                Action.Parameters == null ||
                Action.Parameters.Count == 0 )
                return;

            CSVDataSource QTPCSVDS = GetCSVDataSource(Action.Parameters[0].Split(';')[1]);
            if (QTPCSVDS == null)
            {
                ShowMessage("Cannot open Data Source : " + Action.Parameters[0].Split(';')[1]);
                return;
            }

            // The CSV action names contain "CSV", so the folder action names above are not
            // recognised here and do nothing.
            switch (Action.Action)
            {
                case "Select First CSV Item":
                    QTPCSVDS.SetFirstIndex();
                    break;

                case "Select Previous CSV Item":
                    QTPCSVDS.DecrementIndex();
                    break;

                case "Select Next CSV Item":
                    QTPCSVDS.IncrementIndex();
                    break;

                case "Select Last CSV Item":
                    QTPCSVDS.SetLastIndex();
                    break;

                case "Select Random CSV Item":
                    QTPCSVDS.RandomIndex();
                    break;

                case "Refresh CSV DataSource":
                    QTPCSVDS.RefreshDataSource();
                    break;
            }
        }
        /// <summary>
        /// Resolves a scale data source in the same way; its only action, Get Weight, asks the
        /// scale to refresh.
        /// </summary>
        private void mSerialScaleAction(QTPMacroAction Action, String WindowID, String ControlID)
        {
            if (Action == null ||
                Action.Parameters == null ||
                Action.Parameters.Count == 0)
                return;

            ScaleSerialDataSource thisScale = GetScaleDataSource(Action.Parameters[0].Split(';')[1]);
            if (thisScale == null)
            {
                ShowMessage("Cannot open Data Source : " + Action.Parameters[0].Split(';')[1]);
                return;
            }

            switch (Action.Action)
            {
                case "Get Weight":
                    thisScale.RefreshScale();
                    break;
            }
        }
        /// <summary>
        /// Drives a poker clock data source. Most actions map one-to-one onto a clock method, while
        /// Reconnect Clients and Synchronize Clients work on the clock's clients and state.
        /// </summary>
        private void mPokerClockAction(QTPMacroAction Action, String WindowID, String ControlID)
        {
            if (Action == null ||
                Action.Parameters == null ||
                Action.Parameters.Count == 0)
                return;

            PokerClockDataSource thisClock = GetPokerClockDataSource(Action.Parameters[0].Split(';')[1]);
            if (thisClock == null)
            {
                ShowMessage("Cannot open Data Source : " + Action.Parameters[0].Split(';')[1]);
                return;
            }

            switch (Action.Action)
            {
                case "Start Clock":
                    thisClock.StartClock();
                    break;

                case "Stop Clock":
                    thisClock.StopClock();
                    break;

                case "Pause Clock":
                    thisClock.PauseClock();
                    break;

                case "Next Level":
                    thisClock.SetNextLevel();
                    break;

                case "Previous Level":
                    thisClock.SetPreviousLevel();
                    break;

                case "Restart Level":
                    thisClock.RestartLevel();
                    break;

                case "Reset Clock":
                    thisClock.ResetClock();
                    break;

                // Marks every known client alive again; a null or empty client list is skipped.
                case "Reconnect Clients":
                    if (thisClock.Clients != null &&
                        thisClock.Clients.Count > 0)
                    {
                        foreach (PokerClockDataSource.Client c in thisClock.Clients)
                        {
                            c.isAlive = true;
                        }
                    }
                    break;

                case "Synchronize Clients":
                    // Not sure why, this gave me some trouble: Get Local IP *******************************
                    // https://msdn.microsoft.com/en-us/library/system.net.dns(v=vs.110).aspx
                    String strHostName = System.Net.Dns.GetHostName();
                    // GetHostEntry resolves the host name through DNS and throws SocketException
                    // if resolution fails.
                    System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
                    // It seems Like AddressList[0] = Local IPV6 and AddressList[AddressList.Count()-1] = Local IPV4
                    String ExecutingIP = string.Empty;
                    // With a single address, index 0 is used. Otherwise the last one, the local IPv4
                    // address, is used whatever the list length is.
                    if (ipEntry.AddressList.Count() == 1)
                        ExecutingIP = ipEntry.AddressList[0].ToString();
                    else
                        ExecutingIP = ipEntry.AddressList[ipEntry.AddressList.Count() - 1].ToString();

                    // Execute the synchronization only if this Localhost is NOT the Master Station*****
                    if (ExecutingIP != thisClock.MasterStationIP)
                    {
                        // Synchronize expects Parameters[1] to [7] to hold, after their first
                        // semicolon, the level, time left, running flag, small blind, big blind,
                        // ante and straddle, in that order. Fewer than eight parameters makes the
                        // indexing throw. Convert.ToInt16 throws OverflowException for a level
                        // outside -32768 to 32767. The double and bool conversions throw
                        // FormatException on text they cannot parse, and doubles are read in the
                        // current culture.
                        int Level = Convert.ToInt16(Action.Parameters[1].Split(';')[1]);
                        double TimeLeft = Convert.ToDouble(Action.Parameters[2].Split(';')[1]);
                        bool isClockRunning = Convert.ToBoolean(Action.Parameters[3].Split(';')[1]);
                        double SmallBlind = Convert.ToDouble(Action.Parameters[4].Split(';')[1]);
                        double BigBlind = Convert.ToDouble(Action.Parameters[5].Split(';')[1]);
                        double Ante = Convert.ToDouble(Action.Parameters[6].Split(';')[1]);
                        double Straddle = Convert.ToDouble(Action.Parameters[7].Split(';')[1]);

                        // A station whose address equals MasterStationIP never reaches this call,
                        // so it keeps its own clock state.
                        thisClock.SyncClock(Level, TimeLeft, isClockRunning, SmallBlind, BigBlind, Ante, Straddle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the program named by the key in Parameters[0] to a QTPProgram, or shows a
        /// message and returns null. The key is first compared, after ConvertProgramFolder, against
        /// the file names in Programs.
        /// </summary>
        private QTPProgram GetTargetProgram(QTPMacroAction Action)
        {
            QTPProgram TargetProgram = null;

            // By default, always attempts to find target Program in the Programs list.
            string ProgramFileName = Action.Parameters[0].Split(';')[1];
            if (Programs != null &&
                Programs.Count > 0)
            {
                // Find returns the first match or null; ConvertProgramFolder is applied only to
                // the searched name, not to the stored file names.
                TargetProgram = Programs.Find(p => p.ProgramFileName == ConvertProgramFolder(ProgramFileName));
            }

            // If the program is not in the list, a name starting with \PROGRAMS in any case is
            // rebuilt under the configured ProgramsFolder, keeping only its file name. For
            // example, "\Programs\Menu.qtp" becomes ProgramsFolder + "\Menu.qtp"; any other text
            // is tried as an ordinary path.
            if (TargetProgram == null)
            {
                // ProgramFileName could actually be a full path...
                if (ProgramFileName.Length >= 9 &&
                    ProgramFileName.Substring(0, 9).ToUpper() == @"\PROGRAMS")
                    ProgramFileName = VelviTecPro.Properties.Settings.Default.ProgramsFolder + @"\" + Path.GetFileName(ProgramFileName);

                // A path that is not on disk shows a message and leaves TargetProgram null, so the
                // next check returns null after a second message.
                if (File.Exists(ProgramFileName))
                {
                    // The opened program takes the resolved path as its file name, and the final
                    // loop compares against that path.
                    TargetProgram = OpenQTPProgram(ProgramFileName);
                    TargetProgram.ProgramFileName = ProgramFileName;
                }
                else
                {
                    ShowMessage("Cannot find Program : " + ProgramFileName);
                }
            }

            if (TargetProgram == null)
            {
                ShowMessage("TargetProgram is Null");
                return null;
            }

            // Without a loaded list, the newly opened program is returned as it is.
            if (Programs == null)
                return TargetProgram;
            
            // If the list already holds a program with the same file name, that instance is
            // returned instead of the newly opened one, so callers act on the object held in
            // Programs. This comparison uses the stored file names directly, without
            // ConvertProgramFolder.
            foreach (QTPProgram p in Programs)
            {
                // A null file name only shows a message; the loop carries on with the next
                // program.
                if (p.ProgramFileName == null)
                    ShowMessage("This should not be Null");

                if (p.ProgramFileName == TargetProgram.ProgramFileName)
                    return p;
            }
            return TargetProgram;
        }
        /// <summary>
        /// Runs the same lookup as GetTargetProgram, but takes the program name directly instead of
        /// reading it from an action parameter.
        /// </summary>
        private QTPProgram GetProgramByName(string ProgramName)
        {
            QTPProgram TargetProgram = null;

            // By default, always attempts to find target Program in the Programs list.
            string ProgramFileName = ProgramName;
            if (Programs != null &&
                Programs.Count > 0)
            {
                TargetProgram = Programs.Find(p => p.ProgramFileName == ConvertProgramFolder(ProgramFileName));
            }

            if (TargetProgram == null)
            {
                // ProgramFileName could actually be a full path...
                if (ProgramFileName.Length >= 9 &&
                    ProgramFileName.Substring(0, 9).ToUpper() == @"\PROGRAMS")
                    ProgramFileName = VelviTecPro.Properties.Settings.Default.ProgramsFolder + @"\" + Path.GetFileName(ProgramFileName);

                if (File.Exists(ProgramFileName))
                {
                    TargetProgram = OpenQTPProgram(ProgramFileName);
                    TargetProgram.ProgramFileName = ProgramFileName;
                }
                else
                {
                    ShowMessage("Cannot find Program : " + ProgramFileName);
                }
            }

            if (TargetProgram == null)
            {
                ShowMessage("TargetProgram is Null");
                return null;
            }

            if (Programs == null)
                return TargetProgram;

            foreach (QTPProgram p in Programs)
            {
                if (p.ProgramFileName == null)
                    ShowMessage("This should not be Null");

                if (p.ProgramFileName == TargetProgram.ProgramFileName)
                    return p;
            }
            return TargetProgram;
        }
        /// <summary>
        /// Returns the first running process that has a main window and whose name matches
        /// processName ignoring case, or null. Process names carry no file extension, so "notepad"
        /// matches but "notepad.exe" does not.
        /// </summary>
        private Process GetProcessByName(string processName)
        {
            Process[] processList = Process.GetProcesses();
            foreach (Process process in processList)
            {
                // Processes without a main window are skipped before the name is tested.
                if (process.MainWindowHandle != IntPtr.Zero &&
                    process.ProcessName.ToUpper() == processName.ToUpper())
                {
                    return process;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the process whose main window handle matches the program's stored ProgramHandle
        /// text, or returns null. IntPtr.ToString gives the handle in decimal, so a handle of
        /// 0x1A2B compares as "6699", and the stored text must use the same decimal form.
        /// </summary>
        private Process GetProcessByHandle(QTPProgram targetProgram)
        {
            Process[] processList = Process.GetProcesses();
            foreach (Process process in processList)
            {
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    if (process.MainWindowHandle.ToString() == targetProgram.ProgramHandle)
                    {
                        return process;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Collects each template control whose Name matches ignoring case, across the main window
        /// and every window it owns. It also adds whatever AddEachChildByName returns for each
        /// control's children. Results follow window order, and a control's child matches come
        /// right after the control itself.
        /// </summary>
        private List<QTPControl> FindQTPControlsByName(string Name)
        {
            List<QTPControl> controls = new List<QTPControl>();

            List<QTPWindow> allQTPWindows = new List<QTPWindow>();
            allQTPWindows.Add(MainApp);
            if (MainApp.OwnedWindows != null && MainApp.OwnedWindows.Count > 0)
            {
                foreach (Window w in MainApp.OwnedWindows)
                {
                    // Every owned window is expected to be a QTPWindow; any other window type
                    // makes this cast throw InvalidCastException.
                    allQTPWindows.Add((QTPWindow)w);
                }
            }

            // Get all QTP Controls...
            if (allQTPWindows != null && allQTPWindows.Count > 0)
            {
                foreach (QTPWindow qtpw in allQTPWindows)
                {
                    if (qtpw.QTPTemplate != null &&
                        qtpw.QTPTemplate.QTPControls != null && qtpw.QTPTemplate.QTPControls.Count > 0)
                    {
                        foreach (QTPControl qtpc in qtpw.QTPTemplate.QTPControls)
                        {
                            if (qtpc.Name.ToUpper() == Name.ToUpper())
                            {
                                // Each matching control is updated in place with its window's
                                // canvas position and size. Canvas.GetTop and GetLeft return NaN
                                // when the window has no such attached value set.
                                qtpc.ParentWindowTop = Canvas.GetTop(qtpw);
                                qtpc.ParentWindowLeft = Canvas.GetLeft(qtpw);
                                qtpc.ParentWindowWidthX = qtpw.CanvasWidthX;
                                qtpc.ParentWindowHeightX = qtpw.CanvasHeightX;

                                controls.Add(qtpc);
                            }
                            // Children are searched whether or not the parent itself matched.
                            if (qtpc.QTChildren != null && qtpc.QTChildren.Count > 0)
                            {
                                List<QTPControl> allChildren = new List<QTPControl>();
                                allChildren = AddEachChildByName(Name, qtpc.QTChildren, allChildren);
                                foreach (QTPControl c in allChildren)
                                    controls.Add(c);
                            }
                        }
                    }
                }
            }
            return controls;
        }

        /// <summary>
        /// Runs template macros when a scale's weight changes; a sender that is not a
        /// ScaleSerialDataSource is ignored.
        /// </summary>
        private void thisScaleSerialDataSource_WeightChanged(object sender, RoutedEventArgs e)
        {
            ScaleSerialDataSource thisScale = sender as ScaleSerialDataSource;
            if (thisScale == null)
                return;

            // The main window's template is searched first, matching generic data sources by the
            // scale's DataSourceFileName.
            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == thisScale.DataSourceFileName
                    );
                // Capture the WeightChanged event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with a weight event...
                    List<QTPMacroDef> mds = null;
                    // Weight Changed macros run first, then exactly one of two groups. Weight
                    // Removed runs when the weight is 0, and Weight Added runs for any other
                    // value. For a weight of 0, Changed and then Removed macros run; for 2.5,
                    // Changed and then Added.
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Changed");
                    RunMacros(mds, "Weight Changed", "1", "0");

                    if (thisScale.Weight == 0)
                    {
                        mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Removed");
                        RunMacros(mds, "Weight Removed", "1", "0");
                    }
                    else
                    {
                        mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Added");
                        RunMacros(mds, "Weight Added", "1", "0");
                    }
                }
            }


            // Every owned window's template is then checked the same way, so a data source defined
            // in several windows runs its macros once for each of them.
            if (MainApp.OwnedWindows != null &&
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow qtpw in MainApp.OwnedWindows)
                {
                    if (qtpw.QTPTemplate.GenericDataSources != null
                        && qtpw.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = qtpw.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == thisScale.DataSourceFileName);

                        // Capture the WeightChanged event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with a weight event...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Changed");
                            RunMacros(mds, "Weight Changed", "1", "0");

                            if (thisScale.Weight == 0)
                            {
                                mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Removed");
                                RunMacros(mds, "Weight Removed", "1", "0");
                            }
                            else
                            {
                                mds = thisDS.MacroDefs.FindAll(md => md.Event == "Weight Added");
                                RunMacros(mds, "Weight Added", "1", "0");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs Display Changed macros for the customer display that raised the event. The data
        /// source is matched on the display's file name either as given or after
        /// ConvertProgramFolder, so a template holding either form is found.
        /// </summary>
        private void thisKSCustomerDisplay_DisplayChanged(object sender, RoutedEventArgs e)
        {
            KSCustomerDisplay thisCustomerDisplay = sender as KSCustomerDisplay;

            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == thisCustomerDisplay.DataSourceFileName || gds.FileName == ConvertProgramFolder(thisCustomerDisplay.DataSourceFileName));

                // Capture the DisplayChanged event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with an event of Display Changed...
                    List<QTPMacroDef> mds = null;
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Display Changed");
                    RunMacros(mds, "Display Changed", "1", "0");
                }
            }

            // Owned windows are searched with the same two-form file name match.
            if (MainApp.OwnedWindows != null &&
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow qtpw in MainApp.OwnedWindows)
                {
                    if (qtpw.QTPTemplate.GenericDataSources != null
                        && qtpw.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = qtpw.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == thisCustomerDisplay.DataSourceFileName || gds.FileName == ConvertProgramFolder(thisCustomerDisplay.DataSourceFileName));

                        // Capture the DisplayChanged event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with an event of Display Changed...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Display Changed");
                            RunMacros(mds, "Display Changed", "1", "0");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs Clerked Out macros, matching the data source by its converted or raw file name, in
        /// the main template first and then in each owned window's template.
        /// </summary>
        private void thisKSCustomerDisplay_ClerkedOut(object sender, RoutedEventArgs e)
        {
            KSCustomerDisplay thisCustomerDisplay = sender as KSCustomerDisplay;

            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == ConvertProgramFolder(thisCustomerDisplay.DataSourceFileName) || gds.FileName == thisCustomerDisplay.DataSourceFileName);

                // Capture the ClerkedOut event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with an event of Clerked Out...
                    List<QTPMacroDef> mds = null;
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Clerked Out");
                    RunMacros(mds, "Clerked Out", "1", "0");
                }
            }

            if (MainApp.OwnedWindows != null && 
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow w in MainApp.OwnedWindows)
                {
                    if (w.QTPTemplate.GenericDataSources != null
                        && w.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = w.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == ConvertProgramFolder(thisCustomerDisplay.DataSourceFileName) || gds.FileName == thisCustomerDisplay.DataSourceFileName);

                        // Capture the ClerkedOut event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with an event of Clerked Out...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Clerked Out");
                            RunMacros(mds, "Clerked Out", "1", "0");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs Clerked In macros. Unlike the Display Changed and Clerked Out handlers, it compares
        /// only the raw DataSourceFileName, so a template entry stored in the converted form is not
        /// matched.
        /// </summary>
        private void thisKSCustomerDisplay_ClerkedIn(object sender, RoutedEventArgs e)
        {
            KSCustomerDisplay thisCustomerDisplay = sender as KSCustomerDisplay;

            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                // Capture the ClerkedIn event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with an event of Clerked In...
                    List<QTPMacroDef> mds = null;
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Clerked In");
                    RunMacros(mds, "Clerked In", "1", "0");
                }
            }

            if (MainApp.OwnedWindows != null &&
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow w in MainApp.OwnedWindows)
                {
                    if (w.QTPTemplate.GenericDataSources != null
                        && w.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = w.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                        // Capture the ClerkedIn event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with an event of Clerked In...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Clerked In");
                            RunMacros(mds, "Clerked In", "1", "0");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs Keystroke Closed macros with the raw-name match, in the main template first and
        /// then in each owned window's template.
        /// </summary>
        private void thisKSCustomerDisplay_KeystrokeClosed(object sender, RoutedEventArgs e)
        {
            KSCustomerDisplay thisCustomerDisplay = sender as KSCustomerDisplay;

            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                // Capture the KeystrokeClosed event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with an event of Keystroke Closed...
                    List<QTPMacroDef> mds = null;
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Keystroke Closed");
                    RunMacros(mds, "Keystroke Closed", "1", "0");
                }
            }

            if (MainApp.OwnedWindows != null &&
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow w in MainApp.OwnedWindows)
                {
                    if (w.QTPTemplate.GenericDataSources != null
                        && w.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = w.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                        // Capture the KeystrokeClosed event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with an event of Keystroke Closed...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Keystroke Closed");
                            RunMacros(mds, "Keystroke Closed", "1", "0");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs Keystroke Opened macros in the same way as the Keystroke Closed handler.
        /// </summary>
        private void thisKSCustomerDisplay_KeystrokeOpened(object sender, RoutedEventArgs e)
        {
            KSCustomerDisplay thisCustomerDisplay = sender as KSCustomerDisplay;

            if (MainApp.QTPTemplate.GenericDataSources != null &&
                MainApp.QTPTemplate.GenericDataSources.Count > 0)
            {
                GenericDataSource thisDS = MainApp.QTPTemplate.GenericDataSources.Find(
                    gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                // Capture the KeystrokeOpened event...
                if (thisDS != null &&
                    thisDS.MacroDefs != null &&
                    thisDS.MacroDefs.Count > 0)
                {
                    //Get all macros with an event of Keystroke Opened...
                    List<QTPMacroDef> mds = null;
                    mds = thisDS.MacroDefs.FindAll(md => md.Event == "Keystroke Opened");
                    RunMacros(mds, "Keystroke Opened", "1", "0");
                }
            }

            if (MainApp.OwnedWindows != null &&
                MainApp.OwnedWindows.Count > 0)
            {
                foreach (QTPWindow w in MainApp.OwnedWindows)
                {
                    if (w.QTPTemplate.GenericDataSources != null
                        && w.QTPTemplate.GenericDataSources.Count > 0)
                    {
                        GenericDataSource thisDS = w.QTPTemplate.GenericDataSources.Find(
                            gds => gds.FileName == thisCustomerDisplay.DataSourceFileName);

                        // Capture the KeystrokeOpened event...
                        if (thisDS != null &&
                            thisDS.MacroDefs != null &&
                            thisDS.MacroDefs.Count > 0)
                        {
                            //Get all macros with an event of Keystroke Opened...
                            List<QTPMacroDef> mds = null;
                            mds = thisDS.MacroDefs.FindAll(md => md.Event == "Keystroke Opened");
                            RunMacros(mds, "Keystroke Opened", "1", "0");
                        }
                    }
                }
            }

            // Marks the routed event handled so it stops routing here; it is the only handler in
            // this group that does so, and the others let their events keep routing.
            e.Handled = true;
        }
    }
}
