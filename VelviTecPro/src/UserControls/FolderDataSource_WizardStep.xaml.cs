/*
 * Lets a wizard step pick a folder for the current step's data source. On load the control finds
 * the open SetupWizardDialog, takes the QTPWizard from that dialog's DataContext, and binds itself
 * to CurrentStep.DataSource. The browse button then writes the chosen folder into that same
 * object's Parameter1.
 */
using System.IO;
using System.Windows;
using VelviTecPro.Models;
using VelviTecPro.Dialogs;
using System.Windows.Forms;
using System.Windows.Controls;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for FolderDataSource_WizardStep.xaml
    /// </summary>
    public partial class FolderDataSource_WizardStep : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only by the Loaded handler, and stays null if no SetupWizardDialog is open at that
        /// point.
        /// </summary>
        private QTPWizard _wizard = null;
        public FolderDataSource_WizardStep()
        {
            InitializeComponent();
        }

        private void FolderDatasource_Loaded(object sender, RoutedEventArgs e)
        {
            // If several SetupWizardDialog windows are open, the last one in the collection wins.
            foreach (Window win in System.Windows.Application.Current.Windows)
            {
                if (win.GetType() == typeof(SetupWizardDialog))
                {
                    SetupWizardDialog wizard = (SetupWizardDialog)win;
                    _wizard = (QTPWizard)wizard.DataContext;
                }
            }

            if (_wizard == null) return;

            this.DataContext = _wizard.CurrentStep.DataSource;
        }

        private void BrowseFolderDataSource_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            // Only an existing folder is preselected; otherwise the dialog opens at its default
            // location.
            if (Directory.Exists(_wizard.CurrentStep.DataSource.Parameter1)) folderDialog.SelectedPath = _wizard.CurrentStep.DataSource.Parameter1;

            DialogResult result = folderDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                _wizard.CurrentStep.DataSource.Parameter1 = folderDialog.SelectedPath;
            }
        }
    }
}
