/*
 * Helper members of the main window load encrypted XML templates and programs, serialize and
 * deserialize them, search control and visual trees, and attach data sources to bindings and list
 * controls. Windows are addressed by a tag string: "1" means the main application window, and any
 * other value is matched against the Tag of its owned windows. Several methods take that tag from
 * the part of a control's Tag before the first semicolon. Each template keeps data source
 * definitions keyed by file name; loading a template refreshes them from their files, and binding
 * a control adds a missing definition to the template. Device-style sources are looked up by file
 * name in per-type lists on the window and fetched through a Get method only when absent. Problems
 * go through ShowMessage, which logs to a file, shows a popup or does nothing, depending on a
 * setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Media;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Markup;
using RalteVia;
using RalteVia.PLU;
using RalteVia.DataSources;


using Awesomium.Core;
using Awesomium.Windows.Controls;

// this makes it possible to use the InputSimulator Library

namespace VelviTecPro  {
    public partial class MainWindow : QTPWindow {

        /// <summary>
        /// This matches on Name, compared case-insensitively. It walks QTChildren
        /// recursively, so a control and any of its descendants can all be added. Results is filled
        /// in place and also returned.
        /// </summary>
        private List<QTPControl> AddEachChildByName(string Name, List<QTPControl> QTPControls, List<QTPControl> Results)  {
            List<QTPControl> ChildResults;
            foreach (QTPControl ThisQTPControl in QTPControls) {
                // Both names are upper-cased before comparing, so "OK" matches "ok".
                if (ThisQTPControl.Name.ToUpper() == Name.ToUpper()) {
                    Results.Add(ThisQTPControl);
                }
                if ((ThisQTPControl.QTChildren != null) && (ThisQTPControl.QTChildren.Count > 0)) {
                    // A fresh list per child keeps the recursive matches apart so they can be
                    // appended after this control, giving pre-order results: a parent "Btn" with a
                    // child "btn" yields [parent, child].
                    ChildResults = new List<QTPControl>();
                    ChildResults = AddEachChildByName(Name, ThisQTPControl.QTChildren, ChildResults);
                    foreach (QTPControl ThisChildResult in ChildResults) {
                        Results.Add(ThisChildResult);
                    }
                }
            }
            return Results;
        }

        /// <summary>
        /// Reads the media folder path from application settings on each call; nothing here checks
        /// that the folder exists.
        /// </summary>
        private string GetMediaFolder()  {
            return VelviTecPro.Properties.Settings.Default.MediaFolder;
        }

        /// <summary>
        /// Builds a binding whose source is the QTPControl itself and whose path names one of its
        /// properties; Converter stays null unless one is passed.
        /// </summary>
        private Binding CreateBinding(QTPControl ControlToBind, string BindingPath, IValueConverter Converter = null) {
            Binding ThisBinding = new Binding();
            ThisBinding.Source = ControlToBind;
            // PropertyChanged pushes edits from the target back to the QTPControl on every change
            // rather than on focus loss, which only matters for two-way bindings.
            ThisBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            ThisBinding.Path = new PropertyPath(BindingPath);
            ThisBinding.Converter = Converter;
            return ThisBinding;

        }

        /// <summary>
        /// Lets a press on an element drag the window that owns it, and only does so once the main
        /// application has at least one owned window.
        /// </summary>
        private void b_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            FrameworkElement fe = sender as FrameworkElement;
            if (MainApp.OwnedWindows.Count >= 1) {
                // The element's Tag must hold at least two semicolon-separated parts, the first
                // being the window tag; for example "3;12" drags the owned window tagged "3".
                string[] aWindow = fe.Tag.ToString().Split(';');
                if (aWindow.Length >= 2) {
                    QTPWindow ParentWindow = FindQTPWindowByTag(aWindow[0]);
                    // Only windows flagged CanDrag move; DragMove needs the left button held,
                    // which this MouseLeftButtonDown handler provides at call time.
                    if (ParentWindow.CanDrag) {
                        ParentWindow.Activate();
                        ParentWindow.DragMove();
                    }
                } else {
                    ShowMessage("Bad Split");
                }
            }
        }

        private void b_Click(object sender, RoutedEventArgs e) {

        }

        private void Window_Closing(object sender, CancelEventArgs e) {

            // Any exception is swallowed so the window still closes, though steps after the
            // failing one are skipped.
            try {

                // Hiding the tray icon first removes it even if stopping the server or disposing
                // the browsers throws afterwards.
                QTPTrayNotify.Visible = false;

                StopServer();

                foreach (WebControl ThisWebControl in ABrowsers) {
                    ThisWebControl.Dispose();
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Chooses the output from the LoggingMode setting, compared case-insensitively: "LOG FILE"
        /// appends to LogFile.txt in StartupFolder, "MESSAGE POPUP" shows a message box, and any
        /// other value discards the message.
        /// </summary>
        private void ShowMessage(string Message) {
            switch (VelviTecPro.Properties.Settings.Default.LoggingMode.ToUpper()) {

                case "LOG FILE":
                    try {
                        using (StreamWriter w = File.AppendText(StartupFolder + "\\LogFile.txt")) {
                            // Each entry is one line: the local timestamp, a comma, then the
                            // message.
                            w.WriteLine(DateTime.Now.ToString() + "," + Message);
                            w.Flush();
                            w.Close();
                        }
                    } catch (Exception ex) {
                        // A failed write falls back to a popup so the message and the write error
                        // are still seen.
                        MessageBox.Show("Error Saving Log File" + Environment.NewLine + ex.Message.ToString());
                    }
                    break;

                case "MESSAGE POPUP":
                    MessageBox.Show(Message);
                    break;
            }
        }

        /// <summary>
        /// Returns the main application for "1", otherwise the first owned window whose Tag string
        /// equals the given tag, or null when none does.
        /// </summary>
        private QTPWindow FindQTPWindowByTag(string Tag) {
            if (Tag == "1") {
                return MainApp;
            } else {
                foreach (QTPWindow ThisQTPWindow in MainApp.OwnedWindows) {
                    // Windows with a null Tag are skipped; the comparison is exact and
                    // case-sensitive.
                    if (ThisQTPWindow.Tag != null && (ThisQTPWindow.Tag.ToString() == Tag)) {
                        return ThisQTPWindow;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Re-reads each of the template's data source definitions from its own file and copies the
        /// connection details into the existing entry; null, missing or empty lists return at once.
        /// </summary>
        private void RefreshDataSources(QTPTemplate TemplateToRefresh) {
            if ((TemplateToRefresh == null) || (TemplateToRefresh.GenericDataSources == null) || (TemplateToRefresh.GenericDataSources.Count == 0)) {
                return;
            }
            GenericDataSource RefreshedDataSource = new GenericDataSource();
            foreach (GenericDataSource ThisDataSource in TemplateToRefresh.GenericDataSources) {
                // Replaces the placeholder created above; definitions whose file cannot be opened
                // are skipped and keep their old values.
                RefreshedDataSource = OpenDataSource(ThisDataSource.FileName);
                if (RefreshedDataSource == null)
                    continue;
                // Values are copied into the existing object rather than replacing the list entry,
                // so holders of this GenericDataSource see the update; fields other than the six
                // parameters and Type, such as MacroDefs and HasColumnHeaders, keep their template
                // values.
                ThisDataSource.Parameter1 = RefreshedDataSource.Parameter1;
                ThisDataSource.Parameter2 = RefreshedDataSource.Parameter2;
                ThisDataSource.Parameter3 = RefreshedDataSource.Parameter3;
                ThisDataSource.Parameter4 = RefreshedDataSource.Parameter4;
                ThisDataSource.Parameter5 = RefreshedDataSource.Parameter5;
                ThisDataSource.Parameter6 = RefreshedDataSource.Parameter6;
                ThisDataSource.Type = RefreshedDataSource.Type;
            }
        }

        /// <summary>
        /// Loads a template from a file and returns null for an empty name, a missing file or any
        /// failure, reporting each through ShowMessage.
        /// </summary>
        private QTPTemplate QTPTemplateFromFileName(string FileName) {

            if (FileName == null || FileName == "") { return null; }
            FileName = FileName.Trim();
            // The name is trimmed and passed through ConvertTemplateFolder before the existence
            // check, so the checked, read and recorded paths are all the converted one.
            FileName = ConvertTemplateFolder(FileName);
            try {

                if (!File.Exists(FileName)) {
                    ShowMessage("Cannot find Template " + FileName);
                    return null;
                }

                QTPTemplate ThisTemplate = new QTPTemplate();

                System.IO.StreamReader re = File.OpenText(FileName);
                string contents = null;

                contents = re.ReadToEnd();
                re.Close();
                re.Dispose();

                // The whole file text is decrypted with QTPFileOps.Decrypt before XML
                // deserialization; a deserialization error lands in the catch below.
                ThisTemplate = (QTPTemplate)DeserializeQTTemplate(QTPFileOps.Decrypt(contents));

                // Definitions are refreshed before the template is returned, so bindings made from
                // it use the current contents of the data source files.
                RefreshDataSources(ThisTemplate);

                ThisTemplate.FileName = FileName;
                // A template saved by a demo copy is rejected when the running copy is not a demo;
                // the throw is caught below, so the caller gets null and two messages.
                if (!isDemo && ThisTemplate.isDemo) {
                    throw new InvalidOperationException("This template was modified using a demo version of VelviTecPro and is not valid with your license.  Please resave this template from a registered copy of VelviTecPro.");
                }
                return ThisTemplate;
            } catch (Exception ex) {
                ShowMessage("Error Opening Template : " + ex.Message.ToString());
                ShowMessage("Template Name : " + FileName);
                return null;
            }

        }
        /// <summary>
        /// Serializes a QTPTemplate to an XML string for saving; the result is plain XML, with any
        /// encryption left to the caller.
        /// </summary>
        public string SerializeQTTemplate(object pObject) {
            try {
                string XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(QTPTemplate));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                // The XML is written as UTF-8 into memory through an XmlTextWriter, then the bytes
                // are decoded back into a string by UTF8ByteArrayToString.
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                memoryStream.Close();
                memoryStream.Dispose();
                return XmlizedString;
            } catch (Exception e) {
                // On failure a message box shows the inner exception text and null is returned, so
                // callers must handle a null string.
                MessageBox.Show(e.InnerException.ToString());
                return null;
            }
        }
        /// <summary>
        /// Works like SerializeQTTemplate but for a List of QTPMacroAction; an object of another
        /// type fails into the catch below.
        /// </summary>
        public string SerializeActions(object pObject) {
            try {
                string XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(List<QTPMacroAction>));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                memoryStream.Close();
                memoryStream.Dispose();
                return XmlizedString;
            } catch (Exception e) {
                MessageBox.Show(e.InnerException.ToString());
                return null;
            }
        }
        /// <summary>
        /// Reverses SerializeActions: the string is encoded as UTF-8 bytes and read back as a List
        /// of QTPMacroAction. Exceptions are not caught here and reach the caller.
        /// </summary>
        public object DeserializeActions(string pXmlizedString) {
            XmlSerializer xs = new XmlSerializer(typeof(List<QTPMacroAction>));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            object ReturnObject = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return ReturnObject;
        }
        /// <summary>
        /// Called by QTPTemplateFromFileName after decryption; errors propagate and are reported
        /// there.
        /// </summary>
        public object DeserializeQTTemplate(string pXmlizedString) {
            XmlSerializer xs = new XmlSerializer(typeof(QTPTemplate));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            object ReturnObject = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return ReturnObject;
        }


        /// <summary>
        /// Reads, decrypts and deserializes a program file the same way as a template, but with no
        /// existence check, data source refresh or error handling, so any failure throws to the
        /// caller.
        /// </summary>
        public QTPProgram OpenQTPProgram(string FileName) {
            QTPProgram ThisQTPProgram = new QTPProgram();
            System.IO.StreamReader re = File.OpenText(FileName);
            string contents = null;
            contents = re.ReadToEnd();
            re.Close();
            re.Dispose();

            ThisQTPProgram = (QTPProgram)DeserializeQTPProgram(QTPFileOps.Decrypt(contents));
            return ThisQTPProgram;
        }


        /// <summary>
        /// Reads decrypted XML back into a QTPProgram, uncaught like the other deserializers.
        /// </summary>
        public object DeserializeQTPProgram(string pXmlizedString) {
            XmlSerializer xs = new XmlSerializer(typeof(QTPProgram));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            object ReturnObject = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return ReturnObject;
        }


        /// <summary>
        /// Decodes bytes as UTF-8; pairs with StringToUTF8ByteArray in the XML round trip.
        /// </summary>
        private string UTF8ByteArrayToString(byte[] characters) {
            UTF8Encoding encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters);
            return (constructedString);
        }


        /// <summary>
        /// GetBytes emits no byte order mark, so the stream holds only the encoded characters of
        /// the string.
        /// </summary>
        private byte[] StringToUTF8ByteArray(string pXmlString) {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first descendant whose runtime type is
        /// exactly T, so subclasses of T don't match. A child that isn't a FrameworkElement is
        /// neither matched nor searched. Null comes back when nothing matches.
        /// </summary>
        private static T GetFrameworkElementByType<T>(FrameworkElement referenceElement) where T : FrameworkElement {
            FrameworkElement child = null;
            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(referenceElement); i++) {
                child = VisualTreeHelper.GetChild(referenceElement, i) as FrameworkElement;
                if ((child != null) && (child.GetType() == typeof(T))) {
                    break;
                } else if (child != null) {
                    // child now holds the subtree's result, an exact match or null, so a failed
                    // branch leaves null before the next sibling is tried.
                    child = GetFrameworkElementByType<T>(child);
                    if ((child != null) && (child.GetType() == typeof(T))) {
                        break;
                    }
                }
            }

            return child as T;
        }

        /// <summary>
        /// This uses 'is', so subclasses of childItem match, unlike GetFrameworkElementByType. The
        /// search is depth-first and returns the first match, or null.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;
                else {
                    // Children that don't match are searched in turn before their later siblings,
                    // so the first match in depth-first order wins.
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }


        /// <summary>
        /// Gives every control in the list a new ID from GetNextID for the given window, visiting
        /// each control, then its QTChildren, then its SubChildren. CurrentMaxID rises by one per
        /// control visited, so a control with two QTChildren raises it by three.
        /// </summary>
        private void UpdateChildIDs(List<QTPControl> SourceList, string WindowID) {
            foreach (QTPControl ThisControl in SourceList) {
                CurrentMaxID = CurrentMaxID + 1;
                ThisControl.Id = GetNextID(WindowID);
                if (ThisControl.QTChildren != null) {
                    UpdateChildIDs(ThisControl.QTChildren, WindowID);
                }
                if (ThisControl.SubChildren != null) {
                    UpdateChildIDs(ThisControl.SubChildren, WindowID);
                }
            }
        }

        /// <summary>
        /// Sets a binding's Source from a data source definition found by file name in the window's
        /// template, or opened from that file and added to the template.
        /// </summary>
        private void SetBindingSource(Binding targetBinding, string DataSourceFileName, string WindowID) {

            QTPWindow ThisQTPWindow = FindQTPWindowByTag(WindowID);

            // The template's own definition is preferred; the ?. leaves it null when the template
            // has no list.
            GenericDataSource thisDataSource = ThisQTPWindow.QTPTemplate.GenericDataSources?.Find(gds => gds.FileName == DataSourceFileName);

            if (thisDataSource == null) {
                // When the template lacks it, the definition is opened from its file, stamped with
                // the requested name and added, so later lookups find it.
                thisDataSource = OpenDataSource(DataSourceFileName);
                if (thisDataSource == null) {
                    ShowMessage("Error Assigning DataSource");
                    return;
                }
                thisDataSource.FileName = DataSourceFileName;
                if (ThisQTPWindow.QTPTemplate.GenericDataSources == null) {
                    ThisQTPWindow.QTPTemplate.GenericDataSources = new List<GenericDataSource>();
                }
                if (ThisQTPWindow.QTPTemplate.GenericDataSources.Find(gds => gds.FileName == thisDataSource.FileName) == null) {
                    ThisQTPWindow.QTPTemplate.GenericDataSources.Add(thisDataSource);
                }
            }

            if (thisDataSource == null) {
                ShowMessage("Error Opening DataSource" + Environment.NewLine + DataSourceFileName);
                return;
            }

            // Type picks the source: ADO and CSV build a new table on each call and bind its
            // DefaultView, FLDR binds the folder's FileItems, and an unlisted Type leaves the
            // binding's Source unchanged.
            if (thisDataSource.Type == "ADO") {
                ADODataSource ThisADODataSource = new ADODataSource(thisDataSource.Parameter1, thisDataSource.Parameter2);
                targetBinding.Source = ThisADODataSource.DataTable.DefaultView;
            } else if (thisDataSource.Type == "CSV") {
                CSVDataSource ThisCSVDataSource = new CSVDataSource(thisDataSource.Parameter1, thisDataSource.HasColumnHeaders, thisDataSource.CSVColumnHeader,thisDataSource.CSVColumnType);
                targetBinding.Source = ThisCSVDataSource.ReturnTable.DefaultView;
            } else if (thisDataSource.Type == "FLDR") {
                FolderDataSource ThisFolderDataSource = new FolderDataSource(thisDataSource.Parameter1, thisDataSource.Parameter2);
                targetBinding.Source = ThisFolderDataSource.FileItems;
            }  else if (thisDataSource.Type == "KSDP") {
                KSDataPort ThisKSDP = null;

                // A port already in KSDataPortDataSources with the same file name is reused, so
                // bindings to that file share one instance.
                if ((KSDataPortDataSources != null && KSDataPortDataSources.Count > 0)) {
                   ThisKSDP = KSDataPortDataSources.Find (kdp => kdp.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisKSDP == null) {
                    ThisKSDP = GetKSDPDataSource(thisDataSource.FileName,false);
                    ThisKSDP.DataSourceFileName = DataSourceFileName;
                }
                targetBinding.Source = ThisKSDP;


            } else if (thisDataSource.Type == "KSCD") {
                KSCustomerDisplay ThisKSCD = null;

                // Customer displays follow the same reuse-or-fetch pattern as data ports.
                if ((KSCustomerDisplayDataSources != null && KSCustomerDisplayDataSources.Count > 0)) {
                   ThisKSCD = this.KSCustomerDisplayDataSources.Find(kscd => kscd.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisKSCD == null) {
                    ThisKSCD = this.GetKSCustomerDisplayDataSource(thisDataSource.FileName);
                    ThisKSCD.DataSourceFileName = DataSourceFileName;
                }
                targetBinding.Source = ThisKSCD;


            } else if (thisDataSource.Type == "SCS") {
                ScaleSerialDataSource ThisSCS = null;
                // Scales follow the same reuse-or-fetch pattern, keyed by file name.
                if ((ScaleSerialDataSources != null) && (ScaleSerialDataSources.Count > 0)) {
                    ThisSCS = ScaleSerialDataSources.Find(scs => scs.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisSCS == null) {
                    ThisSCS = GetScaleDataSource(thisDataSource.FileName);
                    ThisSCS.DataSourceFileName = DataSourceFileName;
                }
                targetBinding.Source = ThisSCS;
            } else if (thisDataSource.Type == "PC") {
                PokerClockDataSource ThisPC = null;
                // Poker clocks follow the same reuse-or-fetch pattern.
                if ((PokerClockDataSources != null) && (PokerClockDataSources.Count > 0)) {
                    ThisPC = PokerClockDataSources.Find(pc => pc.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisPC == null) {
                    ThisPC = GetPokerClockDataSource(thisDataSource.FileName);
                    ThisPC.DataSourceFileName = DataSourceFileName;
                }
                targetBinding.Source = ThisPC;
            } else if (thisDataSource.Type == "CALC") {
                CalculationDataSource ThisCalcDataSource = null;
                // Calculation sources follow the same reuse-or-fetch pattern.
                if ((CalculationDataSources != null) && (CalculationDataSources.Count > 0)) {
                    ThisCalcDataSource = CalculationDataSources.Find(calc => calc.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisCalcDataSource == null) {
                    ThisCalcDataSource = GetCalculationDataSource(thisDataSource.FileName);
                    ThisCalcDataSource.DataSourceFileName = DataSourceFileName;
                }
                targetBinding.Source = ThisCalcDataSource;
            }
        }


        /// <summary>
        /// Runs the macros defined for a data port's latest checkpoint in every window whose
        /// template holds that port's data source.
        /// </summary>
        private void thisKSDataPort_CheckPointChanged(object sender, RoutedEventArgs e) {

            KSDataPort ThisDataPort = sender as KSDataPort;
            
            if (MainApp.QTPTemplate.GenericDataSources != null && MainApp.QTPTemplate.GenericDataSources.Count > 0) {
                GenericDataSource ParentDataSource = MainApp.QTPTemplate.GenericDataSources.Find(gds => gds.FileName == ThisDataPort.DataSourceFileName);
                if (ParentDataSource != null && ParentDataSource.MacroDefs != null && ParentDataSource.MacroDefs.Count > 0) {
                    // Only macro definitions whose Event equals the port's LastCheckPoint run; the
                    // checkpoint is passed to RunMacros together with "1" and "0".
                    List<QTPMacroDef> ChildMacroDefs = ParentDataSource.MacroDefs.FindAll(md => md.Event == ThisDataPort.LastCheckPoint);
                    RunMacros(ChildMacroDefs,ThisDataPort.LastCheckPoint,"1","0");
                }


            }
            // Owned windows are checked as well, so a data source defined in several templates
            // runs the macros of each.
            if (MainApp.OwnedWindows != null && MainApp.OwnedWindows.Count > 0) {
                foreach (QTPWindow ThisQTPWindow in MainApp.OwnedWindows) {
                    if (ThisQTPWindow.QTPTemplate.GenericDataSources != null && ThisQTPWindow.QTPTemplate.GenericDataSources.Count > 0) {
                        GenericDataSource ParentDataSource = ThisQTPWindow.QTPTemplate.GenericDataSources.Find(gds => gds.FileName == ThisDataPort.DataSourceFileName);
                        if (ParentDataSource != null && ParentDataSource.MacroDefs != null && ParentDataSource.MacroDefs.Count > 0) {
                            List<QTPMacroDef> ChildMacroDefs = ParentDataSource.MacroDefs.FindAll(md => md.Event == ThisDataPort.LastCheckPoint);
                            RunMacros(ChildMacroDefs, ThisDataPort.LastCheckPoint, "1", "0");
                        }
                    }
                }

            }
            // Marks the routed event handled so it travels no further.
            e.Handled = true;
        }

        /// <summary>
        /// Fills a data grid's ItemsSource from a data source; the owning window comes from the
        /// first semicolon-separated part of the grid's Tag.
        /// </summary>
        private void SetDataGridDataSource(System.Windows.Controls.DataGrid targetControl, string targetDataSourceID) {
            QTPWindow ThisQTPWindow = FindQTPWindowByTag(targetControl.Tag.ToString().Split(';')[0]);

            GenericDataSource thisDataSource = ThisQTPWindow.QTPTemplate.GenericDataSources?.Find(gds => gds.FileName == targetDataSourceID);

            // The definition is reloaded from its file on every call, whatever the lookup above
            // found, and is added to the template only when no entry has that file name.
            thisDataSource = OpenDataSource(targetDataSourceID);
            if (thisDataSource == null) {
                ShowMessage("Error Assigning DataSource");
                return;
            }
            thisDataSource.FileName = targetDataSourceID;
            if (ThisQTPWindow.QTPTemplate.GenericDataSources == null) {
                ThisQTPWindow.QTPTemplate.GenericDataSources = new List<GenericDataSource>();
            }
            if (ThisQTPWindow.QTPTemplate.GenericDataSources.Find(gds => gds.FileName == thisDataSource.FileName) == null) {
                ThisQTPWindow.QTPTemplate.GenericDataSources.Add(thisDataSource);
            }

            if (thisDataSource == null) {
                ShowMessage("Error Opening DataSource" + Environment.NewLine + targetDataSourceID);
                return;
            }

            // ADO and CSV bind a new table's DefaultView, and KSDP binds the port's LineItems,
            // reusing a shared port that matches. Scale and poker clock types are refused with a
            // message; other types leave ItemsSource unchanged.
            if (thisDataSource.Type == "ADO") {
                ADODataSource ThisADODataSource = new ADODataSource(thisDataSource.Parameter1, thisDataSource.Parameter2);
                targetControl.ItemsSource = ThisADODataSource.DataTable.DefaultView;
            } else if (thisDataSource.Type == "CSV") {
                CSVDataSource ThisCSVDataSource = new CSVDataSource(thisDataSource.Parameter1, thisDataSource.HasColumnHeaders, thisDataSource.CSVColumnHeader,thisDataSource.CSVColumnType);
                targetControl.ItemsSource = ThisCSVDataSource.ReturnTable.DefaultView;
            }  else if (thisDataSource.Type == "KSDP") {
                KSDataPort ThisKSDP = null;
                if ((KSDataPortDataSources != null && KSDataPortDataSources.Count > 0)) {
                    ThisKSDP = KSDataPortDataSources.Find(kdp => kdp.DataSourceFileName == thisDataSource.FileName);
                }
                if (ThisKSDP == null) {
                    ThisKSDP = GetKSDPDataSource(thisDataSource.FileName,false);
                    ThisKSDP.DataSourceFileName = targetDataSourceID;
                }
                targetControl.ItemsSource = ThisKSDP.LineItems;
            } else if (thisDataSource.Type == "SCS") {
                ShowMessage("You cannot use a Scale for this Data Source");
                return;
            } else if (thisDataSource.Type == "PC") {
                ShowMessage("You cannot use a Poker Clock for this Data Source");
                return;
            }

        }


        /// <summary>
        /// Fills a list box's ItemsSource and, for table sources, filters the rows by the RowFilter
        /// of the QTPControl it was built from.
        /// </summary>
        private void SetDataListDataSource(System.Windows.Controls.ListBox targetControl, string targetDataSourceID, QTPControl SourceControl) {
            QTPWindow ThisQTPWindow = FindQTPWindowByTag(targetControl.Tag.ToString().Split(';')[0]);

            // Stops silently when the window can't be found, has no template, or its template
            // holds no controls.
            if ((ThisQTPWindow == null) || (ThisQTPWindow.QTPTemplate == null) || ThisQTPWindow.QTPTemplate.QTPControls.Count == 0) { return; }

            GenericDataSource thisDataSource = ThisQTPWindow.QTPTemplate.GenericDataSources?.Find(gds => gds.FileName == targetDataSourceID);

                thisDataSource = OpenDataSource(targetDataSourceID);
                if (thisDataSource == null) {
                    ShowMessage("Error Assigning DataSource");
                    return;
                }
                thisDataSource.FileName = targetDataSourceID;
                if (ThisQTPWindow.QTPTemplate.GenericDataSources == null) {
                    ThisQTPWindow.QTPTemplate.GenericDataSources = new List<GenericDataSource>();
                }
                if (ThisQTPWindow.QTPTemplate.GenericDataSources.Find(gds => gds.FileName == thisDataSource.FileName) == null) {
                    ThisQTPWindow.QTPTemplate.GenericDataSources.Add(thisDataSource);
                }

            if (thisDataSource == null) {
                ShowMessage("Error Opening DataSource" + Environment.NewLine + targetDataSourceID);
                return;
            }

            if (thisDataSource.Type == "ADO") {
                ADODataSource ThisADODataSource = new ADODataSource(thisDataSource.Parameter1, thisDataSource.Parameter2);
                targetControl.ItemsSource = ThisADODataSource.DataTable.DefaultView;
                // filter the data
                DataView ThisDataItemSource = targetControl.ItemsSource as DataView;
                // The DataView applies the control's RowFilter expression; "Category = 'Drinks'"
                // keeps only those rows, and an empty filter shows them all.
                ThisDataItemSource.RowFilter = SourceControl.RowFilter;
            } else if (thisDataSource.Type == "CSV") {
                CSVDataSource ThisCSVDataSource = new CSVDataSource(thisDataSource.Parameter1, thisDataSource.HasColumnHeaders, thisDataSource.CSVColumnHeader,thisDataSource.CSVColumnType);
                targetControl.ItemsSource = ThisCSVDataSource.ReturnTable.DefaultView;
                // filter the data
                DataView ThisDataItemSource = targetControl.ItemsSource as DataView;
                ThisDataItemSource.RowFilter = SourceControl.RowFilter;
                
            } else if (thisDataSource.Type == "FLDR") {
                FolderDataSource ThisFolderDataSource = new FolderDataSource(thisDataSource.Parameter1, thisDataSource.Parameter2);
                targetControl.ItemsSource = ThisFolderDataSource.FileItems;
            } else if (thisDataSource.Type == "KSDP") {
                // Unlike the data grid, the port is fetched with true on every call and the shared
                // list is not searched first.
                KSDataPort ThisKSDP = GetKSDPDataSource(thisDataSource.FileName,true);
                ThisKSDP.DataSourceFileName = targetDataSourceID;
                targetControl.ItemsSource = ThisKSDP.LineItems;
            } else if (thisDataSource.Type == "SCS") {
                // Scale, poker clock and calculation sources are refused with a message; any other
                // unlisted Type leaves ItemsSource unchanged.
                ShowMessage("You cannot use a Scale for this Data Source");
                return;
            } else if (thisDataSource.Type == "PC") {
                ShowMessage("You cannot use a Poker Clock for this Data Source");
                return;
            } else if (thisDataSource.Type == "CALC") {
                ShowMessage("You cannot use a Calculation Data Source");
                return;
            }
        }

    }
}
