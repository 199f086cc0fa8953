/*
 * Wizard step control that lets the user choose a text file path for the wizard's current step. On
 * load it scans the application's windows for a SetupWizardDialog, takes that dialog's DataContext
 * as the wizard and binds itself to the current step's data source. CSV_Click relies on that
 * lookup having found a wizard. The chosen path is written into the data source's Parameter1.
 */
using VelviTecPro.Models;
using VelviTecPro.Dialogs;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for csv_wizardstep.xaml
    /// </summary>
    public partial class CSV_WizardStep : UserControl
    {
        private QTPWizard _wizard;

        public CSV_WizardStep()
        {
            InitializeComponent();
        }

        private void CSV_Loaded(object sender, RoutedEventArgs e)
        {
            // If more than one SetupWizardDialog is open, the last one enumerated supplies the
            // wizard.
            foreach (var window in App.Current.Windows)
            {
                if (window.GetType() == typeof(SetupWizardDialog))
                {
                    var wiz = (SetupWizardDialog) window;
                    _wizard = (QTPWizard) wiz.DataContext;
                }
            }

            // With no dialog found, the control keeps its inherited DataContext.
            if (_wizard == null) return;
            DataContext = _wizard.CurrentStep.DataSource;
        }

        private void CSV_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".TXT"; // Default file extension
            // Turning the existence check off lets the user type the name of a file that does not
            // exist yet.
            dlg.CheckFileExists = false;

            //Start in the directory of the current file
            if (!string.IsNullOrEmpty(_wizard.CurrentStep.DataSource.Parameter1) &&
                Directory.Exists(Path.GetDirectoryName(_wizard.CurrentStep.DataSource.Parameter1)))
                dlg.InitialDirectory = Path.GetDirectoryName(_wizard.CurrentStep.DataSource.Parameter1);

            dlg.Filter = "Keystroke DataPort Files (.TXT)|*.TXT"; // Filter files by extension
            var result = dlg.ShowDialog();

            // ShowDialog gives null or false on cancel, and GetValueOrDefault treats both as no
            // choice, so Parameter1 stays as it was.
            if (result.GetValueOrDefault())
            {
                _wizard.CurrentStep.DataSource.Parameter1 = dlg.FileName;
            }
        }
    }
}
