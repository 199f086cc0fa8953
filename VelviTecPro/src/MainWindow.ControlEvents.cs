/*
 * Turns events raised by controls built from a window's design template into macro runs, and
 * adjusts the view for some list and grid controls. Media, browser and data grid handlers supply
 * an event name, and the element's Tag ("windowTag;controlId") is used to find the owning window
 * and the control's design definition. Each action of the matching macro definitions is either run
 * locally through RunActions or sent to one or more remote servers, and for every remote address
 * ConnectToServer is called right before SendMessageToServer. Remote addresses can be placeholders
 * of the form "=[TYPE.name.property.format]". ConvertSourceControl resolves these against live
 * controls, data source files or the clock into a list of strings. The remaining handlers only
 * change the view: they fade media in, scroll to or select the last grid row, and start or stop
 * mouse interception on list boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Windows.Media.Animation;
using System.IO;
using System.Printing;
using System.Management;
using System.Windows.Threading;
using Microsoft.Win32;
using Awesomium;
using mshtml;
using System.IO.Pipes;
using System.Reflection;
using System.Printing.Interop;
using System.Windows.Interop;
using VelviTecPro.Properties;
using RalteVia;
using RalteVia.DataSources;
using System.Net.Mail;


namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        #region Events

        #region MediaElement
        /// <summary>
        /// Fades the player in from fully transparent to fully opaque over one second, each time
        /// new media opens. The handler expects its sender to be a MediaElement.
        /// </summary>
        private void thisMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            MediaElement _thisMediaElement = sender as MediaElement;
            _thisMediaElement.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(1))));
        }
        
        private void thisMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement _thisMediaElement = sender as MediaElement;
            // Only sources whose URI text ends with one of these audio or video extensions raise
            // the "MediaEnded" macro. The match is case-sensitive, so a source ending in ".MP4"
            // runs nothing.
            if (_thisMediaElement.Source.ToString().EndsWith(".mpeg") || _thisMediaElement.Source.ToString().EndsWith(".avi") || _thisMediaElement.Source.ToString().EndsWith(".mp4") || _thisMediaElement.Source.ToString().EndsWith(".3gp")  || _thisMediaElement.Source.ToString().EndsWith(".mp3")  || _thisMediaElement.Source.ToString().EndsWith(".wav"))
            {
                runMacro(sender, "MediaEnded");
            }
        }
        #endregion

        #region Awesomium
        /// <summary>
        /// Only main-frame loads count, so frames nested inside a page do not each raise
        /// "PageLoaded".
        /// </summary>
        private void thisABrowser_LoadingFrameComplete(object sender, Awesomium.Core.FrameEventArgs e)
        {
            if (e.IsMainFrame == true)
            {
                runMacro(sender, "PageLoaded");
            }
        }

        /// <summary>
        /// Raises "DocumentReady" for every document-ready notification, with no frame filtering.
        /// </summary>
        private void thisABrowser_DocumentReady(object sender, Awesomium.Core.DocumentReadyEventArgs e)
        {
            runMacro(sender, "DocumentReady");
        }
		#endregion

		#region runMacro
        /// <summary>
        /// Central dispatcher for event-driven macros. It resolves the sender to its window and
        /// design-time control, drags the window if the control is a drag handle, then handles
        /// every action of every macro definition whose Event equals macroEventName. Each action is
        /// wrapped in its own one-element list, so remote and local actions in one definition are
        /// handled separately, in list order.
        /// </summary>
        private void runMacro(object sender, string macroEventName)
        {
            FrameworkElement senderElement = (FrameworkElement)sender;
            // The tag is read from the sender's parent, so the sender must have a FrameworkElement
            // parent with a non-null Tag, or the next line throws.
            FrameworkElement senderElementParent = (FrameworkElement)senderElement.Parent;
            // The Tag has the name of the window, a ';' then followed by the control id on the design surface.
            // Some controls can have multiple parts, ie. text box has the border and the text, the variable thisControlId is the control id on the design surface.
            string[] tagsplit = senderElementParent.Tag.ToString().Split(new char[] { ';' });
            // The tag must contain a ';' or indexing [1] throws. For example, "Main;12" gives
            // windowTagId "Main" and thisControlId "12".
            string windowTagId = tagsplit[0];
            string thisControlId = tagsplit[1];

            QTPWindow currentWindow = null;
            // The main window is matched first. Otherwise the owned windows are scanned, and
            // because the loop does not stop at a match, the last owned window with that tag wins.
            if (MainApp.Tag.ToString() == windowTagId)
            {
                currentWindow = MainApp;
            }
            else
            {
                foreach (QTPWindow window in MainApp.OwnedWindows)
                {
                    if (window.Tag != null)
                    {
                        if (window.Tag.ToString() == windowTagId)
                        {
                            currentWindow = window;
                        }
                    }
                }
            };

        // When no window carries the tag, a message is shown and nothing else runs.
        if (currentWindow == null)
        {
            ShowMessage("Could not Find Target Window");
            return;
        }

            // The control is looked up in the window's design template by the id from the tag, so
            // its macros come from the design definition rather than from the live element.
            QTPControl qTPControl = FindQTPControlById(currentWindow.QTPTemplate.QTPControls, thisControlId);
            if (qTPControl == null)
            {
                ShowMessage("Could not Find Target Control");
                return;
            }

            // Dragging happens before any macro and for whatever event name was passed in. A
            // drag-handle control therefore still drags when it has no macros for this event.
            if (qTPControl.isDragHandle)
            {
                DragTemplateWindow(currentWindow);
            }

            // This will get the exact actions that need to happen if they are defined in the control for the event being processed
            foreach (QTPMacroDef macroDef in qTPControl.QTPMacroDefs)
            {
                // Event names are compared with exact, case-sensitive equality, so "PageLoaded"
                // does not match "pageloaded".
                if (macroDef.Event == macroEventName)
                {
                    if (macroDef.Actions != null && macroDef.Actions.Count > 0)
                    {
                        
                        // Get the macro action and see if there is a Remote IP that we need to send the actions to
                        foreach (QTPMacroAction macroAction in macroDef.Actions)
                        {
                            if (macroAction.RemoteIP != null && macroAction.RemoteIP != "" && macroAction.RemoteIP != "0.0.0.0" && macroAction.RemoteIP != "0.0.0.0")
                            {
                                // A remote action without a port is reported as invalid and is not
                                // run locally either.
                                if (macroAction.RemoteIP != null && macroAction.RemoteIP != "" && macroAction.RemotePort != null && macroAction.RemotePort != "")
                                {
                                    List<QTPMacroAction> MacroList = new List<QTPMacroAction>();
                                    MacroList.Add(macroAction);

                                    // RemoteIP may be a literal address or a "=[...]" placeholder.
                                    // ConvertSourceControl returns a literal as its only entry, or
                                    // one entry per selected row or value for a placeholder. Two
                                    // selected rows that hold addresses therefore give two
                                    // connect-and-send rounds for the same action.
                                    List<string> remoteIPs = this.ConvertSourceControl(macroAction.RemoteIP);
                                    if (remoteIPs != null && remoteIPs.Count > 0)
                                    {
                                        foreach (string remoteIP in remoteIPs)
                                        {
                                            // Each address gets its own connection before the same
                                            // single-action list is sent. Entries are used as
                                            // returned, including empty strings.
                                            ConnectToServer(remoteIP, macroAction.RemotePort);
                                            SendMessageToServer(MacroList, true);
                                        }

                                    }
                                    else
                                    {
                                        // This branch is reached only when resolution produced no
                                        // entries. A RemoteIP starting with "=[" is an unresolved
                                        // placeholder and is skipped; any other value is tried as
                                        // a literal address.
                                        if (macroAction.RemoteIP.Substring(0, 2) != "=[")
                                        {
                                            ConnectToServer(macroAction.RemoteIP, macroAction.RemotePort);
                                            SendMessageToServer(MacroList, true);
                                        }
                                    }
                                    

                                }
                                else
                                {
                                    ShowMessage("Invalid IP Address or Port");
                                }
                            }
                            else
                            {
                                // Local actions are passed along with the window tag and control
                                // id taken from the sender's tag.
                                List<QTPMacroAction> MacroList = new List<QTPMacroAction>();
                                MacroList.Add(macroAction);
                                RunActions(MacroList, windowTagId, thisControlId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the browser from ABrowsers when it is unloaded, so an unloaded browser is not
        /// kept in that collection.
        /// </summary>
        private void thisABrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            ABrowsers.Remove(sender as Awesomium.Windows.Controls.WebControl);
        }

        #endregion

        #region thisListBox_MouseLeave

        /// <summary>
        /// Pairs with thisListBox_MouseEnter: each leave stops the interception that the enter
        /// started.
        /// </summary>
        private void thisListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            InterceptMouse.StopIntercepting(sender as ListBox);
        }

        #endregion

        #region thisListBox_MouseEnter

        /// <summary>
        /// Interception starts when the pointer enters the list box and stops when it leaves, so it
        /// is active only while the pointer is over that list box.
        /// </summary>
        private void thisListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            InterceptMouse.StartIntercepting(sender as ListBox);
        }

		#endregion

		#region thisDataGrid_ScrollToBottom
        /// <summary>
        /// Fires as each row is prepared for display. The grid therefore scrolls to its last row
        /// every time rows load, which keeps newly appended rows in view.
        /// </summary>
        private void thisDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGrid thisDataGrid = sender as DataGrid;
            if (thisDataGrid != null)
            {
                if (thisDataGrid.Items != null && thisDataGrid.Items.Count > 0)
                {
                    if (thisDataGrid.Items.Count > 0)
                    {
                        // Relies on the grid template's first visual child being a Decorator (a
                        // Border in the default template) whose child is the ScrollViewer. With a
                        // different template, either cast yields null and no scrolling happens.
                        var decorator = VisualTreeHelper.GetChild(thisDataGrid, 0) as Decorator;
                        if (decorator != null)
                        {
                            var scrollViewer = decorator.Child as ScrollViewer;
                            if (scrollViewer != null)
                            {
                                scrollViewer.ScrollToEnd();
                            }
                        }
                    }
                }
            }
        }

		#endregion

		#region thisDataGrid_SelectEndOfDataGrid
        /// <summary>
        /// Selects the last item whenever a row loads, so with 5 items SelectedIndex becomes 4.
        /// Changing SelectedIndex raises the grid's selection events, which can run
        /// SelectionChanged macros if that handler is also attached to the grid.
        /// </summary>
        private void thisDataGrid_LoadingRowSelect(object sender, DataGridRowEventArgs e)
        {
            DataGrid thisDataGrid = sender as DataGrid;
            if (thisDataGrid != null)
            {
                if (thisDataGrid.Items != null && thisDataGrid.Items.Count > 0)
                {
                    thisDataGrid.SelectedIndex = thisDataGrid.Items.Count - 1;
                }
            }
        }

		#endregion

		#region thisDataGrid_SelectedCellsChanged

        /// <summary>
        /// Runs "SelectionChanged" macros for a data grid. Unlike runMacro, it reads the tag from
        /// the sender itself and resolves remote action parameters against the current selection
        /// before sending. It clones the design definitions first, so that resolution never writes
        /// into them.
        /// </summary>
        private void thisDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid _thisDataGrid = sender as DataGrid;
            // Returns early when nothing is selected. This also ends the second call raised when
            // "Click" mode below clears the selection.
            if (_thisDataGrid.SelectedItem == null || _thisDataGrid.SelectedItems == null)
            {
                return;
            }

            FrameworkElement senderElement = sender as FrameworkElement;
            // The Tag has the name of the window, a ';' then followed by the control id on the design surface.
            // Some controls can have multiple parts, ie. text box has the border and the text, the variable thisControlId is the control id on the design surface.
            string[] tagsplit = senderElement.Tag.ToString().Split(new char[] { ';' });
            // Same "windowTag;controlId" split as in runMacro; a tag without ';' throws here.
            string windowTagId = tagsplit[0];
            string thisControlId = tagsplit[1];

            QTPWindow currentWindow = null;
            // Window lookup works as in runMacro: the main window first, otherwise the last owned
            // window whose tag matches.
            if (MainApp.Tag.ToString() == windowTagId)
            {
                currentWindow = MainApp;
            }
            else
            {
                foreach (QTPWindow window in MainApp.OwnedWindows)
                {
                    if (window.Tag != null)
                    {
                        if (window.Tag.ToString() == windowTagId)
                        {
                            currentWindow = window;
                        }
                    }
                }
            };

        if (currentWindow == null)
        {
            ShowMessage("Could not Find Target Window");
            return;
        }

            // The control definition supplies the macros, the selection mode and the click-sound
            // flag used below.
            QTPControl qTPControl = FindQTPControlById(currentWindow.QTPTemplate.QTPControls, thisControlId);
            if (qTPControl == null)
            {
                ShowMessage("Could not Find Target Control");
                return;
            }
            // Copy the design time Defs for this control only
            QTPTemplate templateControlOnly = new QTPTemplate();
            // Make a copy of the control defs since we are going to replace them based on existing data selections
            templateControlOnly.QTPMacroDefs = qTPControl.QTPMacroDefs;
            // The round trip through serialization is what makes the copy deep. Assigning
            // QTPMacroDefs alone shares the same list, so writing resolved parameters into it
            // would overwrite the design-time placeholders, and the next selection would find
            // values instead of placeholders.
            string qTPTemplateStr = SerializeQTTemplate(templateControlOnly);
            // Reset the Defs with a fresh copy
            QTPTemplate templateControlOnlyFresh = (QTPTemplate)DeserializeQTTemplate(qTPTemplateStr);
            // This will get the exact actions that need to happen if they are defined in the control for the event being processed
            foreach (QTPMacroDef macroDef in templateControlOnlyFresh.QTPMacroDefs)
            {
                // Only definitions for the fixed event name "SelectionChanged" run here.
                if (macroDef.Event == "SelectionChanged")
                {
                    if (macroDef.Actions != null && macroDef.Actions.Count > 0)
                    {
                        // Get the macro action and see if there is a Remote IP that we need to send the actions to
                        foreach (QTPMacroAction macroAction in macroDef.Actions)
                        {
                            // The remote test is the same as in runMacro. Local actions in the
                            // else branch run from the fresh copy, and their parameters are not
                            // resolved here.
                            if (macroAction.RemoteIP != null && macroAction.RemoteIP != "" && macroAction.RemoteIP != "0.0.0.0" && macroAction.RemoteIP != "0.0.0.0")
                            {
                                if (macroAction.RemoteIP != null && macroAction.RemoteIP != "" && macroAction.RemotePort != null && macroAction.RemotePort != "")
                                {
                                    // Parameters are "name;value" pairs, each resolved here before
                                    // it is sent.
                                    for (int i = 0; i < macroAction.Parameters.Count; i++)
                                    {
                                        // Each entry is replaced in place on the cloned action, so
                                        // the resolved value exists only for this selection.
                                        macroAction.Parameters[i] = ResolveRemoteParameter(macroAction.Parameters[i]);
                                    }

                                    List<QTPMacroAction> MacroList = new List<QTPMacroAction>();
                                    MacroList.Add(macroAction);

                                    // Unlike runMacro, nothing is sent when resolution yields no
                                    // entries, and null or empty entries are skipped. A resolved
                                    // list of one address and an empty string therefore sends
                                    // once.
                                    List<string> remoteIPs = this.ConvertSourceControl(macroAction.RemoteIP);
                                    if (remoteIPs != null && remoteIPs.Count > 0)
                                    {
                                        foreach (string remoteIP in remoteIPs)
                                        {
                                            if (remoteIP != null)
                                            {
                                                if (remoteIP != "")
                                                {
                                                    ConnectToServer(remoteIP, macroAction.RemotePort);
                                                    SendMessageToServer(MacroList, true);
                                                }
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    ShowMessage("Invalid IP Address or Port");
                                }
                            }
                            else
                            {
                                List<QTPMacroAction> MacroList = new List<QTPMacroAction>();
                                MacroList.Add(macroAction);
                                RunActions(MacroList, windowTagId, thisControlId);
                            }
                        }
                    }
                }
            }

            // In "Click" mode the selection is cleared after the actions run, so picking the same
            // row again raises a new change. Clearing the selection re-enters this handler, which
            // returns at the null check at the top.
            if (_thisDataGrid != null)
            {
                if (_thisDataGrid.SelectedItem != null)
                {
                    if (qTPControl != null)
                    {
                        if (qTPControl.SelectionMode == "Click")
                        {
                            _thisDataGrid.SelectedItem = null;
                        }
                    }
                }
            }

            ///////////////////// Play Audio If Enabled
            if (qTPControl.PlayClickSound)
            {
                // The sound plays last, after every action has been run or sent and any selection
                // has been cleared.
                PlayClickSoundFile();
            }
        }        
        #endregion

        #endregion


        /// <summary>
        /// Resolves a "=[TYPE.name.property.format]" placeholder into a list of strings; input that
        /// is not a placeholder comes back as its only entry. The text between the first two
        /// characters and the last one is split on '.'. TYPE picks the source (grid or list
        /// selection, data source file, control text or clock), name and property choose what to
        /// read, and an optional fourth part is a string.Format pattern. Unresolvable placeholders
        /// mostly return the input text, but some paths return an empty string or an empty list.
        /// </summary>
        public List<string> ConvertSourceControl(string StringToParse)
        {
            List<string> result = new List<string>();

            // A dot written as "\." is hidden behind "~~~~~" before splitting, so it survives
            // inside the format part. For example, "=[DATAGRID.Orders.Total.{0:0\.00}]" splits
            // into four parts and the format becomes "{0:0.00}". Unescaped, it would split into
            // "{0:0" and "00}", and the fifth part would be ignored.
            StringToParse = StringToParse.Replace("\\.", "~~~~~");

            // Strings shorter than six characters, or not starting with '=', fall through to the
            // end and come back as the only entry.
            if (StringToParse != null && StringToParse != "" && StringToParse.Length >= 6)
            {
                if (StringToParse.Substring(0, 1) == "=")
                {
                    // Drops the first two characters and the last one without checking that they
                    // are "[" and "]". For example, "=[DATASOURCE.Calc1.Result]" becomes
                    // "DATASOURCE.Calc1.Result".
                    string[] splitby = StringToParse.Substring(2, StringToParse.Length - 3).Split(new char[] { '.' });

                    // Fewer than three parts cannot name a type, a control and a property, so the
                    // input text comes back as the only entry.
                    if (splitby == null || splitby.Length < 3)
                    {
                        result.Add(StringToParse);
                        return result;
                    }

                    string type = splitby[0];
                    string controlName = splitby[1];
                    string property = splitby[2];
                    // format keeps the raw fourth part with the escapes still hidden, while
                    // tString restores the dots. Both are empty when there is no fourth part, so
                    // they agree on whether a pattern was given.
                    string format = splitby.Length >= 4 ? splitby[3] : "";
                    string tString = "";
                    if (splitby.Length >= 4)
                    {
                        tString = splitby[3].Replace("~~~~~", ".");
                    }

                    // Type matching ignores case. controlName and property keep their case, and
                    // several branches below compare them exactly as written.
                    switch (type.ToUpper())
                    {
                        // Below will check data grid, data view and data control since they are all the same template
                        case "DATAVIEW":
                        case "DATAGRID":
                        case "DATACONTROL":
                            // All elements with this name are found. An unknown name yields a
                            // single empty string rather than the placeholder.
                            List<FrameworkElement> elements = FindElementByName(controlName);
                            if (elements == null || elements.Count == 0)
                            {
                                result.Add("");
                                return result;
                            };
                            List<object> selectedItems = new List<object>();
                            foreach (FrameworkElement element in elements)
                            {
                                // Grids are found through their host Border, and exact type checks
                                // mean subclasses of Border or ListBox are not recognized. Only
                                // the grid's SelectedItem, the first item of the selection, is
                                // taken even when several rows are selected.
                                if (element.GetType() == typeof(Border))
                                {
                                    var dborder = element as Border;
                                    if (dborder != null && dborder.Child != null)
                                    {
                                        if (dborder.Child.GetType() == typeof(DataGrid))
                                        {
                                            var fdataGrid = dborder.Child as DataGrid;
                                            if (fdataGrid != null)
                                            {
                                                if (fdataGrid.SelectedItems != null)
                                                {
                                                    if (fdataGrid.SelectedItems.Count > 0)
                                                    {
                                                        selectedItems.Add(fdataGrid.SelectedItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (element.GetType() == typeof(ListBox))
                                {
                                    // A list box contributes every selected item, each cast to
                                    // DataRowView, so its items must be data rows. With no
                                    // selection the result is a single empty string.
                                    var flstObj = element as ListBox;
                                    if (flstObj.SelectedItems.Count > 0)
                                    {
                                        foreach (DataRowView item in flstObj.SelectedItems)
                                        {
                                            selectedItems.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        result.Add("");
                                        return result;
                                    }
                                }
                                // The first item's type decides how all items are read. The return
                                // at the end of this block means only the first found element is
                                // examined, and a grid with no selection returns an empty list.
                                if (selectedItems != null && selectedItems.Count > 0 && selectedItems[0] != null)
                                {
                                    // File items map a fixed set of property names to FileItem
                                    // members; a name not in the list adds nothing for that item.
                                    if (selectedItems[0].GetType() == typeof(FolderDataSource.FileItem))
                                    // Used for the folder data source type
                                    {
                                        foreach (FolderDataSource.FileItem item in selectedItems)
                                        {
                                            
                                            if (property == "FileName")
                                            {
                                                result.Add(item.FileName);
                                            }
                                            else if (property == "FilePath")
                                            {
                                                result.Add(item.FilePath);
                                            }
                                            else if (property == "Path")
                                            {
                                                result.Add(item.Path);
                                            }
                                            else if (property == "Name")
                                            {
                                                result.Add(item.Name);
                                            }
                                            else if (property == "Directory")
                                            {
                                                result.Add(item.Directory);
                                            }
                                            else if (property == "Extension")
                                            {
                                                result.Add(item.Extension);
                                            }
                                            else if (property == "Size")
                                            {
                                                result.Add(item.Size.ToString());
                                            }
                                            else if (property == "CreationTime")
                                            {
                                                result.Add(item.CreationTime.ToString());
                                            }
                                            else if (property == "LastAccessTime")
                                            {
                                                result.Add(item.LastAccessTime.ToString());
                                            }
                                            else if (property == "LastWriteTime")
                                            {
                                                result.Add(item.LastWriteTime.ToString());
                                            }
                                            else if (property == "SourceFolder")
                                            {
                                                result.Add(item.SourcePath.ToString());
                                            }
                                        }
                                    }
                                    else if (selectedItems[0].GetType() == typeof(KSDataPortLineItem))
                                    // All properties of the Line Item class will be in here, since we are using reflection to get the DataPort item
                                    {
                                        // Line items are read by reflection, so property must
                                        // match a public property name exactly, case included. The
                                        // optional pattern is applied with string.Format, and a
                                        // null value without a pattern becomes an empty string.
                                        foreach (KSDataPortLineItem item in selectedItems)
                                        {
                                            var prop = item.GetType().GetProperty(property);
                                            // If the property doesn't exist in the class then just report the keyword
                                            if (prop == null)
                                            {
                                                // An unknown property adds the input text after any
                                                // entries already collected, then stops.
                                                result.Add(StringToParse);
                                                return result;
                                            }
                                            if (tString != "")
                                            {
                                                result.Add(string.Format(tString, prop.GetValue(item, null)));
                                            }
                                            else
                                            {
                                                object o = prop.GetValue(item, null);
                                                if (o != null)
                                                {
                                                    result.Add(o.ToString());
                                                }
                                                else
                                                {
                                                    result.Add("");
                                                }
                                            }
                                        }
                                    }

                                    else if (selectedItems != null && selectedItems.Count > 0 && selectedItems[0] != null)
                                    {
                                        // Remaining items are treated as data rows and read by
                                        // column name. For example, with pattern "{0:C}" and a
                                        // column value of 12.5, the entry is that amount formatted
                                        // as currency for the current culture.
                                        foreach (DataRowView item in selectedItems)
                                        {
                                            if (tString == "")
                                            {
                                                result.Add(item.Row[property].ToString());
                                            }
                                            else
                                            {
                                                result.Add(string.Format(tString, item.Row[property]));
                                            }
                                        }
                                    }
                                }
                                return result;
                            }
                            if (MainApp != null && MainApp.OwnedWindows != null && MainApp.OwnedWindows.Count > 0)
                            {
                                foreach (QTPWindow window in MainApp.OwnedWindows)
                                {
                                    List<FrameworkElement> elements2 = FindElementByName(controlName);
                                    foreach (FrameworkElement element in elements2)
                                    {
                                        ListBox theList = element as ListBox;
                                        foreach (DataRowView item in theList.SelectedItems)
                                        {
                                            result.Add(item.Row[property].ToString());
                                        }
                                        return result;
                                    }
                                }
                            }
                            result.Add(StringToParse);
                            return result;

                        case "DATASOURCE":
                            // The data source definition lives in the file "<name>.qtpds". It is
                            // opened once to read its Type, and the matching typed getter below
                            // opens the same file name again. A missing file returns the input
                            // text.
                            GenericDataSource qTPDataSource = OpenDataSource(controlName + ".qtpds");
                            if (qTPDataSource == null)
                            {
                                result.Add(StringToParse);
                                return result;
                            }
                            switch (qTPDataSource.Type.ToUpper())
                            {
                                case "FLDR":
                                    FolderDataSource sourceFolder = GetFolderDataSource(controlName + ".qtpds");
                                    if (sourceFolder == null)
                                    {
                                        result.Add(StringToParse);
                                        return result;
                                    }
                                    string currentfile = sourceFolder.GetCurrentItem();
                                    // One entry is added per file in the folder. Path, Name,
                                    // Directory and Extension all come from the current item,
                                    // while Size, the time fields and SourceFolder come from each
                                    // file in turn. With three files, "Name" yields the current
                                    // file's name three times. "FileName" and "FilePath" are not
                                    // handled in this branch.
                                    foreach (FolderDataSource.FileItem item in sourceFolder.FileItems)
                                    {
                                        if (property == "Path")
                                        {
                                            result.Add(sourceFolder.GetCurrentItem());
                                        }
                                        else if (property == "Name")
                                        {
                                            result.Add(System.IO.Path.GetFileName(sourceFolder.GetCurrentItem()));
                                        }
                                        else if (property == "Directory")
                                        {
                                            result.Add(System.IO.Path.GetDirectoryName(sourceFolder.GetCurrentItem()));
                                        }
                                        else if (property == "Extension")
                                        {
                                            result.Add(System.IO.Path.GetExtension(sourceFolder.GetCurrentItem()));
                                        }
                                        else if (property == "Size")
                                        {
                                            result.Add(item.Size.ToString());
                                        }
                                        else if (property == "CreationTime")
                                        {
                                            result.Add(item.CreationTime.ToString());
                                        }
                                        else if (property == "LastAccessTime")
                                        {
                                            result.Add(item.LastAccessTime.ToString());
                                        }
                                        else if (property == "LastWriteTime")
                                        {
                                            result.Add(item.LastWriteTime.ToString());
                                        }
                                        else if (property == "SourceFolder")
                                        {
                                            result.Add(item.SourcePath);
                                        }
                                    }
                                    return result;
                                case "CSV":
                                    CSVDataSource sourceCSV = GetCSVDataSource(controlName + ".qtpds");
                                    if (sourceCSV == null)
                                    {
                                        result.Add(StringToParse);
                                        return result;
                                    }
                                    // CSV values come from the current row's column named by
                                    // property.
                                    result.Add(sourceCSV.GetCurrentItem(property));
                                    return result;
                                case "KSDP":
                                    // Values are read by reflection from the data port object
                                    // itself, not from a line item, and an unknown property
                                    // returns the input text.
                                    KSDataPort qtallDataPort = GetKSDPDataSource(controlName + ".qtpds", false);
                                    var propdp = qtallDataPort.GetType().GetProperty(property);
                                    // If the property doesn't exist in the class then just report the keyword
                                    if (propdp == null)
                                    {
                                        result.Add(StringToParse);
                                        return result;
                                    }
                                    if (tString != null && tString != "")
                                    {
                                        result.Add(string.Format(tString, propdp.GetValue(qtallDataPort, null)));
                                    }
                                    else
                                    {
                                        result.Add(propdp.GetValue(qtallDataPort, null).ToString());
                                    }
                                    return result;
                                case "KSCD":
                                    KSCustomerDisplay kSCustomerDisplay = GetKSCustomerDisplayDataSource(controlName + ".qtpds");
                                    // For this source and those that follow, property names are
                                    // compared in upper case, so "LastDisplay" and "LASTDISPLAY"
                                    // both match. An unrecognized name returns an empty list.
                                    if (property.ToUpper() == "LASTDISPLAY")
                                    {
                                        result.Add(kSCustomerDisplay.LastDisplay);
                                    }
                                    else if (property.ToUpper() == "ISKEYSTROKEOPEN")
                                    {
                                        result.Add(kSCustomerDisplay.IsKeystrokeOpen.ToString());
                                    }
                                    else if (property.ToUpper() == "ISKEYSTROKECLERKEDIN")
                                    {
                                        result.Add(kSCustomerDisplay.IsKeystrokeClerkedIn.ToString());
                                    }
                                    return result;
                                case "SCS":
                                    ScaleSerialDataSource scaleSerialDataSource = GetScaleDataSource(controlName + ".qtpds");
                                    if (property.ToUpper() == "WEIGHT")
                                    {
                                        result.Add(scaleSerialDataSource.Weight.ToString());
                                    }
                                    return result;
                                case "KSOF":
                                    KeystrokeScaleOut keystrokeScaleOut = GetKeystrokeScaleOutDataSource(controlName + ".qtpds");
                                    // The waiting flag is returned as "1" or "0" rather than
                                    // "True" or "False".
                                    if (property.ToUpper() == "WAITINGONSCALE")
                                    {
                                        if (keystrokeScaleOut.WaitingOnScale == true)
                                        {
                                            result.Add("1");
                                        }
                                        else
                                        {
                                            result.Add("0");
                                        }
                                    }
                                    return result;
                                case "CALC":
                                    CalculationDataSource calculationDataSource = GetCalculationDataSource(controlName + ".qtpds");
                                    // With a pattern, Result is passed through string.Format. For
                                    // example, "{0:0\.00}" written in the placeholder formats a
                                    // numeric Result of 3.14159 as "3.14". Without a pattern,
                                    // Result.ToString() is used.
                                    if (property.ToUpper() == "RESULT")
                                    {
                                        if (String.IsNullOrEmpty(format))
                                        {
                                            result.Add(calculationDataSource.Result.ToString());
                                        }
                                        else
                                        {
                                            // tString is the fourth part of the placeholder with
                                            // escaped dots restored, applied as a string.Format
                                            // pattern to Result.
                                            result.Add(string.Format(tString, calculationDataSource.Result));
                                        }
                                    }
                                    else if (property.ToUpper() == "CALCULATION")
                                    {
                                        result.Add(calculationDataSource.Calculation);
                                    }
                                    else if (property.ToUpper() == "CALCULATION WITH VARIABLES")
                                    {
                                        result.Add(calculationDataSource.CalculationWithVariables);
                                    }
                                    return result;
                                case "PC":
                                    PokerClockDataSource pokerClockDataSource = GetPokerClockDataSource(controlName + ".qtpds");
                                    // A missing poker clock source returns an empty list, whereas
                                    // a missing folder or CSV source returns the input text.
                                    if (pokerClockDataSource == null)
                                    {
                                        // The data source doesn't exist
                                        return result;
                                    }
                                    if (property.ToUpper() == "ISCLOCKRUNNING")
                                    {
                                        result.Add(pokerClockDataSource.ClockIsRunning.ToString());
                                    }
                                    else if (property.ToUpper() == "ONBREAK")
                                    {
                                        result.Add(pokerClockDataSource.OnBreak.ToString());
                                    }
                                    else if (property.ToUpper() == "SECONDS REMAINING IN LEVEL")
                                    {
                                        result.Add(pokerClockDataSource.SecondsRemaining.ToString());
                                    }
                                    else if (property.ToUpper() == "MINUTES REMAINING IN LEVEL")
                                    {
                                        result.Add(pokerClockDataSource.MinutesRemaining.ToString());
                                    }
                                    else if (property.ToUpper() == "HOURS REMAINING IN LEVEL")
                                    {
                                        result.Add(pokerClockDataSource.HoursRemaining.ToString());
                                    }
                                    else if (property.ToUpper() == "MINUTES ELAPSED")
                                    {
                                        result.Add(pokerClockDataSource.MinutesElapsed.ToString());
                                    }
                                    else if (property.ToUpper() == "CURRENTLEVEL")
                                    {
                                        result.Add(pokerClockDataSource.CurrentLevel.ToString());
                                    }
                                    else if (property.ToUpper() == "CURRENTLEVELDESCRIPTION")
                                    {
                                        result.Add(pokerClockDataSource.CurrentLevelDescription.ToString());
                                    }
                                    else if (property.ToUpper() == "ANTE")
                                    {
                                        result.Add(pokerClockDataSource.Ante.ToString());
                                    }
                                    else if (property.ToUpper() == "SMALLBLIND")
                                    {
                                        result.Add(pokerClockDataSource.SmallBlind.ToString());
                                    }
                                    else if (property.ToUpper() == "BIGBLIND")
                                    {
                                        result.Add(pokerClockDataSource.BigBlind.ToString());
                                    }
                                    else if (property.ToUpper() == "NEXTLEVEL")
                                    {
                                        result.Add(pokerClockDataSource.NextLevel.ToString());
                                    }
                                    else if (property.ToUpper() == "NEXTLEVELDESCRIPTION")
                                    {
                                        result.Add(pokerClockDataSource.NextLevelDescription.ToString());
                                    }
                                    else if (property.ToUpper() == "NEXTANTE")
                                    {
                                        result.Add(pokerClockDataSource.NextAnte.ToString());
                                    }
                                    else if (property.ToUpper() == "NEXTSMALLBLIND")
                                    {
                                        result.Add(pokerClockDataSource.NextSmallBlind.ToString());
                                    }
                                    else if (property.ToUpper() == "NEXTBIGBLIND")
                                    {
                                        result.Add(pokerClockDataSource.NextBigBlind.ToString());
                                    }

                                    return result;


                                // Unknown data source types return the input text.
                                default:
                                    result.Add(StringToParse);
                                    return result;
                            }

                        case "TEXT":
                            // TEXT uses only the control name, and the first matching design
                            // control decides the value. Because fewer than three parts already
                            // returned above, the placeholder still needs a property part here, as
                            // in "=[TEXT.Title.Text]".
                            if (splitby.Length >= 2)
                            {
                                string theName = splitby[1];
                                List<QTPControl> qTPControls = FindQTPControlsByName(theName);
                                foreach (QTPControl control in qTPControls)
                                {
                                    if (control.Type == "DateTime")
                                    {
                                        // A DateTime control gives the current time in its own
                                        // format. For example, DateTimeFormat "HH:mm" builds
                                        // "{0:HH:mm}", which gives "14:05" at five past two in the
                                        // afternoon.
                                        result.Add(String.Format("{0:" + control.DateTimeFormat + "}", DateTime.Now));
                                    }
                                    else
                                    {
                                        result.Add(control.Text);
                                    }
                                    return result;
                                }
                            }
                            // When no control has that name, the input text is returned.
                            result.Add(StringToParse);
                            return result;

                        case "DATETIME":
                            if (splitby.Length >= 2)
                            {
                                // The second part selects a component of the current local time,
                                // formatted with the current culture. The third part is required
                                // by the earlier length check but is not used, and an unknown
                                // component name returns an empty list.
                                string DateTimeStr = splitby[1];
                                switch (DateTimeStr)
                                {
                                    case "Date":
                                        result.Add(DateTime.Now.ToShortDateString());
                                        break;
                                    case "Time":
                                        result.Add(DateTime.Now.ToShortTimeString());
                                        break;
                                    case "Date and Time":
                                        result.Add(DateTime.Now.ToString());
                                        break;
                                    case "Month":
                                        result.Add(DateTime.Now.Month.ToString());
                                        break;
                                    case "Day":
                                        result.Add(DateTime.Now.Day.ToString());
                                        break;
                                    case "Year":
                                        result.Add(DateTime.Now.Year.ToString());
                                        break;
                                    case "Hour":
                                        result.Add(DateTime.Now.Hour.ToString());
                                        break;
                                    case "Minute":
                                        result.Add(DateTime.Now.Minute.ToString());
                                        break;
                                    case "Second":
                                        result.Add(DateTime.Now.Second.ToString());
                                        break;
                                    default:
                                        break;
                                }

                            }
                            else
                            {
                                result.Add(StringToParse);
                                return result;
                            }
                            return result;

                        // Media sources are not resolved here and come back as the input text.
                        case "MEDIASOURCE":
                            result.Add(StringToParse);
                            return result;
                        default:
                            result.Add(StringToParse);
                            return result;
                    }
                }
            }
            // Input that is not a placeholder, such as a literal address, is returned as the only
            // entry. This lets callers handle plain and placeholder RemoteIP values the same way.
            result.Add(StringToParse);
            return result;
        }
    }
}
