/*
 * Handles a list box selection change in MainWindow. It can first animate the selected item's
 * canvas. It then finds the owning window and control from the sender's Tag and runs that
 * control's "SelectionChanged" macro actions. Each action runs either locally or by connecting to
 * and messaging one or more remote servers. The control's macro definitions pass through
 * SerializeQTTemplate and DeserializeQTTemplate before any parameters are resolved. Afterwards a
 * click sound plays, and in "CLICK" selection mode the selection is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using System.Net.Sockets;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.XPath;
using Awesomium.Windows.Controls;
using Awesomium.Core;
using System.Windows.Xps.Packaging;
using System.Printing;
using RalteVia;

namespace VelviTecPro
{
    public partial class MainWindow
    {
        #region MultiSelect

        private void thisListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox myListBox = sender as ListBox;
            // Clearing the selection at the end of this handler raises SelectionChanged again with
            // nothing selected, and this guard ends that second pass.
            if (myListBox.SelectedItem == null || myListBox.SelectedItems == null)
            {
                return;
            }

            //Animate Button Press
            if (VelviTecPro.Properties.Settings.Default.ClickAnimation == true)
            {
                // ContainerFromIndex gives null when no container exists for the selected index,
                // and the animation is then skipped.
                ListBoxItem selectedListBoxItem = myListBox.ItemContainerGenerator.ContainerFromIndex(myListBox.SelectedIndex) as ListBoxItem;
                if (selectedListBoxItem != null)
                {
                    // getting the ContentPresenter of the selected item
                    ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(selectedListBoxItem);
                    selectedListBoxItem.ContentTemplateSelector.SelectTemplate(new Canvas(), null);
                    ConditionalTemplateSelector cts = selectedListBoxItem.ContentTemplateSelector as ConditionalTemplateSelector;
                    Canvas canvasObj = null;
                    // The canvas is looked up by name in the standard template first. Any
                    // exception from FindName is swallowed, so a failed lookup just leaves
                    // canvasObj null.
                    try { canvasObj = cts.StandardTemplate.FindName("DataTemplateCanvas", myContentPresenter) as Canvas; }
                    catch { }
                    if (canvasObj == null)
                    {
                        // If the standard template has no such canvas, each conditional template
                        // is tried against the same presenter.
                        foreach (DataControlCondition dcc in cts.DataControlConditions)
                        {
                            try { canvasObj = dcc.ConditionalTemplate.FindName("DataTemplateCanvas", myContentPresenter) as Canvas; }
                            catch { }
                        }
                    }
                    if (canvasObj != null)
                    {
                        // Only a canvas actually found in one of the templates is animated.
                        AnimateButtonPress(canvasObj);
                    }
                }
            }

            FrameworkElement feSender = sender as FrameworkElement;
            // The sender's Tag holds "windowTagId;thisControlId", for example "1;7".
            string[] tagsplit = feSender.Tag.ToString().Split(';');
            string windowTagId = tagsplit[0];
            string thisControlId = tagsplit[1];

            QTPWindow qTPWindow = null;
            // The main window is checked first. Otherwise every owned window with a non-null Tag
            // equal to the id is a match, and the last one found is used.
            if (MainApp.Tag.ToString() == windowTagId)
            {
                qTPWindow = MainApp;
            }
            else
            {
                foreach (QTPWindow window in MainApp.OwnedWindows)
                {
                    if (window.Tag != null && window.Tag.ToString() == windowTagId)
                    {
                        qTPWindow = window;
                    }
                }
            }

            if (qTPWindow == null)
            {
                ShowMessage("Could not Find Target Window");
                return;
            }

            // The control is looked up by its id among the controls of the chosen window's
            // template.
            QTPControl qTPControl = FindQTPControlById(qTPWindow.QTPTemplate.QTPControls, thisControlId);
            if (qTPControl == null)
            {
                ShowMessage("Could not Find Target Control");
                return;
            }


            // A fresh template holding only the control's macro definitions is serialized and
            // deserialized. The loop below then works on the deserialized objects.
            QTPTemplate tempTemplate = new QTPTemplate();
            tempTemplate.QTPMacroDefs = qTPControl.QTPMacroDefs;
            string serializedTemplate = SerializeQTTemplate(tempTemplate);
            QTPTemplate macroOnlyTemplate = DeserializeQTTemplate(serializedTemplate) as QTPTemplate;
            foreach (QTPMacroDef qtpMD in macroOnlyTemplate.QTPMacroDefs)
            {
                // Only macros bound to the "SelectionChanged" event are run, and their actions run
                // in list order.
                if (qtpMD.Event == "SelectionChanged")
                {
                    if (qtpMD.Actions != null && qtpMD.Actions.Count > 0)
                    {
                        foreach (QTPMacroAction myMacroAction in qtpMD.Actions)
                        {
                            if (myMacroAction.RemoteIP != null && myMacroAction.RemoteIP != "" && myMacroAction.RemoteIP != "0.0.0.0")
                            {
                                //blow up the parameter values
                                if (myMacroAction.RemoteIP != null && myMacroAction.RemoteIP != "" && myMacroAction.RemotePort != null && myMacroAction.RemotePort != "")
                                {
                                    //blow up the macroAction parameters
                                    for (int i = 0; i < myMacroAction.Parameters.Count; i++)
                                    {
                                        // Each parameter is replaced in place by its resolved
                                        // value before the action is sent.
                                        myMacroAction.Parameters[i] = ResolveRemoteParameter(myMacroAction.Parameters[i]);
                                    }
                                    List<QTPMacroAction> myMacroActions = new List<QTPMacroAction>();
                                    myMacroActions.Add(myMacroAction);
                                    // ConvertSourceControl may turn RemoteIP into a list of
                                    // addresses. For each address, a connection is opened and the
                                    // single-action list is sent.
                                    List<string> remoteIPs = ConvertSourceControl(myMacroAction.RemoteIP);
                                    if (remoteIPs != null && remoteIPs.Count > 0)
                                    {
                                        foreach (string remoteIP in remoteIPs)
                                        {
                                            ConnectToServer(remoteIP, myMacroAction.RemotePort);
                                            SendMessageToServer(myMacroActions, true);
                                        }
                                    }
                                    else
                                    {
                                        // With no address list, a RemoteIP starting with "=[" is
                                        // not sent at all, and any other value is used directly as
                                        // the address.
                                        if (myMacroAction.RemoteIP.Substring(0, 2) != "=[")
                                        {
                                            ConnectToServer(myMacroAction.RemoteIP, myMacroAction.RemotePort);
                                            SendMessageToServer(myMacroActions, true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when RemoteIP is set but RemotePort is null or
                                    // empty.
                                    ShowMessage("Invalid IP Address or Port");
                                }
                            }
                            else
                            {
                                List<QTPMacroAction> myMacroActions = new List<QTPMacroAction>();
                                myMacroActions.Add(myMacroAction);
                                RunActions(myMacroActions, windowTagId, thisControlId);
                            }
                        }
                    }
                }
            }
            // The event is marked handled only after all matching macros have been processed.
            e.Handled = true;

            //play a sound!
            PlayClickSoundFile();

            // The mode is compared in upper case, so "click" also matches. Clearing the selection
            // lets the user pick the same item again and raise this event once more.
            if (qTPControl.SelectionMode.ToUpper() == "CLICK")
            {
                //unselect the listbox
                myListBox.SelectedItem = null;
            }
        }

        #endregion
    }
}
