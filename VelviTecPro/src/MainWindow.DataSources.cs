/*
 * Each Get*DataSource method follows one pattern. OpenDataSource reads and decrypts the file, then
 * the matching list is searched for a source whose Name is the resolved path. Only on a miss is a
 * new source built from the file's parameters and added to the list, which is created on first
 * use. For customer displays and scales, the new source is also wired to this window's handlers. A
 * file that cannot be found shows two messages, one from OpenDataSource and one from the caller,
 * and gives null. thisKSDataPort_LineItemChanged takes the other direction, running a data port's
 * macros across the open templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using RalteVia;
using RalteVia.DataSources;

namespace VelviTecPro
{
    /// <summary>
    /// Opening the data source files and creating the live sources, as GetKSDPDataSource does: each
    /// source is cached under its resolved file name (Name), keeps the name as asked for in
    /// DataSourceFileName, and has its handlers subscribed once, when it is created.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Reads a .qtpds file (a "\Programs\" name is resolved first). FileName of the result is the
        /// resolved path. A missing file is reported and gives null.
        /// </summary>
        private GenericDataSource OpenDataSource(string FileName)
        {
            // This resolved name is both the path checked and the cache key, so two names that
            // resolve to the same file share one live source.
            string filename = ConvertProgramFolder(FileName);
            if (!File.Exists(filename))
            {
                ShowMessage("Cannot find File : " + filename);
                return null;
            }
            GenericDataSource thisGDS;
            // The whole file is read, decrypted by QTPFileOps.Decrypt, then deserialized; the
            // reader is disposed before FileName is set.
            using (StreamReader Reader = File.OpenText(filename))
            {
                thisGDS = (GenericDataSource)VelviTecPro.Helpers.TemplateHelpers.DeserializeQTPDataSource(QTPFileOps.Decrypt(Reader.ReadToEnd()));
            }
            // Overwrites whatever FileName the file itself held, so the lookups in the Get methods
            // compare resolved paths.
            thisGDS.FileName = filename;
            return thisGDS;
        }

        private KSCustomerDisplay GetKSCustomerDisplayDataSource(string FileName)
        {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null)
            {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            KSCustomerDisplay thisKSCD = null;
            if (KSCustomerDisplayDataSources != null)
                thisKSCD = KSCustomerDisplayDataSources.Find(kscd => kscd.Name == thisGDS.FileName);
            if (thisKSCD == null)
            {
                // The file is read and parsed on every call, but only a new display uses
                // Parameter1 and Parameter2. A cached one keeps the values it was built with, even
                // if the file has changed since.
                thisKSCD = new KSCustomerDisplay(thisGDS.Parameter1, thisGDS.Parameter2);
                thisKSCD.Name = thisGDS.FileName;
                thisKSCD.DataSourceFileName = FileName;
                if (KSCustomerDisplayDataSources == null) KSCustomerDisplayDataSources = new List<KSCustomerDisplay>();
                KSCustomerDisplayDataSources.Add(thisKSCD);

                // Handlers are attached only when the display is created, so repeated calls for
                // the same file never add a second subscription.
                thisKSCD.DisplayChanged += thisKSCustomerDisplay_DisplayChanged;
                thisKSCD.ClerkedIn += thisKSCustomerDisplay_ClerkedIn;
                thisKSCD.ClerkedOut += thisKSCustomerDisplay_ClerkedOut;
                thisKSCD.KeystrokeOpened += thisKSCustomerDisplay_KeystrokeOpened;
                thisKSCD.KeystrokeClosed += thisKSCustomerDisplay_KeystrokeClosed;
            }
            return thisKSCD;
        }

        private ScaleSerialDataSource GetScaleDataSource(string FileName)
        {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null)
            {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            ScaleSerialDataSource thisSCS = null;
            if (ScaleSerialDataSources != null)
                thisSCS = ScaleSerialDataSources.Find(scs => scs.Name == thisGDS.FileName);
            if (thisSCS == null)
            {
                // The scale takes four parameters from the file where the customer display takes
                // two. A cache hit ignores them, as it does for the display.
                thisSCS = new ScaleSerialDataSource(thisGDS.Parameter1, thisGDS.Parameter2, thisGDS.Parameter3, thisGDS.Parameter4);
                thisSCS.Name = thisGDS.FileName;
                thisSCS.DataSourceFileName = FileName;
                if (ScaleSerialDataSources == null) ScaleSerialDataSources = new List<ScaleSerialDataSource>();
                ScaleSerialDataSources.Add(thisSCS);

                thisSCS.WeightChanged += thisScaleSerialDataSource_WeightChanged;
            }
            return thisSCS;
        }

        private KeystrokeScaleOut GetKeystrokeScaleOutDataSource(string FileName)
        {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null)
            {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            KeystrokeScaleOut thisKSOF = null;
            if (KeystrokeScaleOutDataSources != null)
                thisKSOF = KeystrokeScaleOutDataSources.Find(ksof => ksof.Name == thisGDS.FileName);
            if (thisKSOF == null)
            {
                // Unlike the display and the scale, this source gets no event handlers here.
                thisKSOF = new KeystrokeScaleOut(thisGDS.Parameter1, thisGDS.Parameter2);
                thisKSOF.Name = thisGDS.FileName;
                thisKSOF.DataSourceFileName = FileName;
                if (KeystrokeScaleOutDataSources == null) KeystrokeScaleOutDataSources = new List<KeystrokeScaleOut>();
                KeystrokeScaleOutDataSources.Add(thisKSOF);
            }
            return thisKSOF;
        }

        private PokerClockDataSource GetPokerClockDataSource(string FileName)
        {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null)
            {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            PokerClockDataSource thisPC = null;
            if (PokerClockDataSources != null)
                thisPC = PokerClockDataSources.Find(pc => pc.Name == thisGDS.FileName);
            if (thisPC == null)
            {
                thisPC = new PokerClockDataSource(thisGDS.Parameter1, thisGDS.Parameter2, thisGDS.Parameter3, thisGDS.Parameter4);
                thisPC.Name = thisGDS.FileName;
                thisPC.DataSourceFileName = FileName;
                if (PokerClockDataSources == null) PokerClockDataSources = new List<PokerClockDataSource>();
                PokerClockDataSources.Add(thisPC);
            }
            return thisPC;
        }

        /// <summary>
        /// Also the target of ProcessGetCalculationDatasourceDelegate, which the value converter uses.
        /// </summary>
        private CalculationDataSource GetCalculationDataSource(string FileName)
        {
            GenericDataSource thisGDS = this.OpenDataSource(FileName);
            if (thisGDS == null)
            {
                this.ShowMessage("Error opening DataSource");
                return null;
            }
            CalculationDataSource thisCalc = null;
            if (CalculationDataSources != null)
                thisCalc = CalculationDataSources.Find(calc => calc.Name == thisGDS.FileName);
            if (thisCalc == null)
            {
                // Parameter1 and Parameter2 are not passed here. The calculation receives
                // ProcessSourceControlBuilderParameters, then Parameter3 and Parameter4, then
                // three nulls.
                thisCalc = new CalculationDataSource(ProcessSourceControlBuilderParameters, thisGDS.Parameter3, thisGDS.Parameter4, null, null, null);
                thisCalc.Name = thisGDS.FileName;
                thisCalc.DataSourceFileName = FileName;
                if (CalculationDataSources == null) CalculationDataSources = new List<CalculationDataSource>();
                CalculationDataSources.Add(thisCalc);
            }
            return thisCalc;
        }

        /// <summary>
        /// Runs the "Line Item Changed" macros of the data port's data source, in the main window's
        /// template and in each owned window's, as thisKSDataPort_CheckPointChanged does for checkpoints.
        /// Grids and lists show LineItems, which changes in place, so they need no reset.
        /// </summary>
        private void thisKSDataPort_LineItemChanged(object sender, RoutedEventArgs e)
        {
            // Each template's GenericDataSources entries are matched against this port's
            // DataSourceFileName, which is the name as it was asked for, not the resolved path.
            KSDataPort ThisDataPort = sender as KSDataPort;

            // The main template comes first, then each owned window's in OwnedWindows order; null
            // templates are skipped in the loop.
            List<QTPTemplate> Templates = new List<QTPTemplate> { MainApp.QTPTemplate };
            if (MainApp.OwnedWindows != null)
            {
                foreach (QTPWindow ThisQTPWindow in MainApp.OwnedWindows)
                    Templates.Add(ThisQTPWindow.QTPTemplate);
            }
            foreach (QTPTemplate ThisTemplate in Templates)
            {
                if (ThisTemplate == null || ThisTemplate.GenericDataSources == null)
                    continue;
                // Only the first entry in each template with that file name is used, so its macros
                // run once per template that holds it.
                GenericDataSource ParentDataSource = ThisTemplate.GenericDataSources.Find(gds => gds.FileName == ThisDataPort.DataSourceFileName);
                if (ParentDataSource != null && ParentDataSource.MacroDefs != null && ParentDataSource.MacroDefs.Count > 0)
                {
                    // The Event text must equal "Line Item Changed" exactly, including case and
                    // spacing, for a macro to run.
                    List<QTPMacroDef> ChildMacroDefs = ParentDataSource.MacroDefs.FindAll(md => md.Event == "Line Item Changed");
                    RunMacros(ChildMacroDefs, "Line Item Changed", "1", "0");
                }
            }
            // Marking the routed event handled stops it from reaching later handlers that do not
            // ask for handled events.
            e.Handled = true;
        }
    }
}
