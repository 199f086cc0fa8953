/*
 * Wizard step for a Keystroke DataPort data source. On load it finds the SetupWizardDialog's
 * QTPWizard and binds to the current step's data source. The browse button writes a chosen .TXT
 * path back into that data source.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using VelviTecPro.Dialogs;
using VelviTecPro.Models;
using VelviTecPro.Properties;
using VelviTecPro.ViewModels;
using RalteVia;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for KSCustomerDisplay_WizardStep.xaml
    /// </summary>
    public partial class KSCustomerDisplay_WizardStep : UserControl
    {
        private QTPWizard _wizard;

        public KSCustomerDisplay_WizardStep()
        {
            InitializeComponent();
        }

        private void KSCustomerDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = null;
            foreach (Window wnd in Application.Current.Windows)
                if (wnd.GetType() == typeof(SetupWizardDialog))
                {
                    window = (SetupWizardDialog)wnd;
                    _wizard = (QTPWizard)window.DataContext;
                }

            if (_wizard == null) return;
            // Binds to whichever step is current when the control loads.
            DataContext = _wizard.CurrentStep.DataSource;
        }

        private void KSCustomerDisplay_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".TXT"; // Default file extension

            // Lets the user name a file that does not exist yet.
            dlg.CheckFileExists = false;

            // Opens in the folder of the current path only when that folder exists; otherwise the
            // dialog picks its own starting folder.
            if( Directory.Exists(Path.GetDirectoryName(_wizard.CurrentStep.DataSource.PathAndFileName)))
                dlg.InitialDirectory = Path.GetDirectoryName(_wizard.CurrentStep.DataSource.PathAndFileName);
            dlg.Filter = "Keystroke DataPort Files (.TXT)|*.TXT"; // Filter files by extension

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Open document
                _wizard.CurrentStep.DataSource.PathAndFileName = dlg.FileName;
            }
        }
    }
}
