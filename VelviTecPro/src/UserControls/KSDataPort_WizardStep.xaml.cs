/*
 * Lets a wizard step pick a Keystroke DataPort .KFO file for the current step's data source. On
 * load the control finds the open SetupWizardDialog, takes its QTPWizard, and binds itself to
 * CurrentStep.DataSource. The browse handler stores the chosen path in PathAndFileName and also
 * copies it into the KSDP_Source text box.
 */
using System.IO;
using System.Windows;
using VelviTecPro.Models;
using VelviTecPro.Dialogs;
using System.Windows.Controls;
using Microsoft.Win32;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for KSDataPort_WizardStep.xaml
    /// </summary>
    public partial class KSDataPort_WizardStep : UserControl
    {
        private QTPWizard _wizard = null;

        public KSDataPort_WizardStep()
        {
            InitializeComponent();
        }

        private void KSDataPort_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(SetupWizardDialog))
                {
                    SetupWizardDialog wizard = (SetupWizardDialog)win;
                    _wizard = (QTPWizard)wizard.DataContext;
                }
            }

            // With no wizard found, the DataContext is left unset.
            if (_wizard == null) return;

            this.DataContext = _wizard.CurrentStep.DataSource;
        }

        private void KSDPBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DefaultExt = ".KFO";
            // A file name that does not exist yet is accepted, so the user can name a new file;
            // DefaultExt adds .KFO when the typed name has no extension.
            fileDialog.CheckFileExists = false;
            // The dialog starts in the folder of the current path only when that folder exists.
            if (Directory.Exists(Path.GetDirectoryName(_wizard.CurrentStep.DataSource.PathAndFileName))) fileDialog.InitialDirectory = Path.GetDirectoryName(_wizard.CurrentStep.DataSource.PathAndFileName);
            fileDialog.Filter = "Keystroke DataPort Files (.KFO)|*.KFO";

            if (fileDialog.ShowDialog() == true)
            {
                _wizard.CurrentStep.DataSource.PathAndFileName = fileDialog.FileName;
                KSDP_Source.Text = _wizard.CurrentStep.DataSource.PathAndFileName;
            }
        }
    }
}
