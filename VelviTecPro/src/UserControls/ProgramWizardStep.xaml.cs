/*
 * Wizard step that configures one program from the chosen template. On load it takes the QTPWizard
 * from the open SetupWizardDialog, shows the program's EXE in the header and binds to the current
 * step's program. Two browse buttons write a chosen executable path or Keystroke temp file path
 * back into that program. Each dialog starts in a folder derived from the program's current
 * settings.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using VelviTecPro.Dialogs;
using VelviTecPro.Helpers;
using VelviTecPro.Models;
using VelviTecPro.Properties;
using VelviTecPro.ViewModels;
using RalteVia;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for Program_WizardStep.xaml
    /// </summary>
    public partial class Program_WizardStep : UserControl
    {
        private QTPWizard _wizard;

        public Program_WizardStep()
        {
            InitializeComponent();
        }

        private void Program_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = null;
            foreach (Window wnd in Application.Current.Windows)
                if (wnd.GetType() == typeof (SetupWizardDialog))
                {
                    window = (SetupWizardDialog) wnd;
                    _wizard = (QTPWizard) window.DataContext;
                }

            // With no wizard, the header and DataContext are left as declared.
            if (_wizard == null) return;
            HeaderText.Text = String.Format("Configure Program - {0}", _wizard.CurrentStep.Program.EXE);
            // Later browse handlers change this same program object, so bound fields see the new
            // paths.
            DataContext = _wizard.CurrentStep.Program;
        }

        private void ProgramBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".exe"; // Default file extension

            // The program must already exist on disk, unlike the temp file chosen below.
            dlg.CheckFileExists = true;
            if (Directory.Exists(_wizard.CurrentStep.Program.Path))
                dlg.InitialDirectory = _wizard.CurrentStep.Program.Path;
            dlg.Filter = "Programs |*.exe;*.com;*.bat;*.cmd|All Files|*.*"; // Filter files by extension

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Open document
                _wizard.CurrentStep.Program.PathAndFileName = dlg.FileName;
            }

        }

        private void KSTempBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".tmp"; // Default file extension

            dlg.CheckFileExists = false;

            // The temp file's own folder, after ConvertProgramFolder, is preferred. Without a temp
            // path, the program's folder is used, and a folder that does not exist is never set as
            // the starting folder.
            if (!String.IsNullOrEmpty(_wizard.CurrentStep.Program.KSTempFilePath))
            {
                if (Directory.Exists(Path.GetDirectoryName(TemplateHelpers.ConvertProgramFolder(_wizard.CurrentStep.Program.KSTempFilePath))))
                    dlg.InitialDirectory = Path.GetDirectoryName(TemplateHelpers.ConvertProgramFolder(_wizard.CurrentStep.Program.KSTempFilePath));
            }
            else
            {
                if (Directory.Exists(Path.GetDirectoryName(_wizard.CurrentStep.Program.PathAndFileName)))
                    dlg.InitialDirectory = Path.GetDirectoryName(_wizard.CurrentStep.Program.PathAndFileName);
            }
            dlg.Filter = "Keystroke Tempfile |*.tmp"; // Filter files by extension

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Open document
                _wizard.CurrentStep.Program.KSTempFilePath = dlg.FileName;
            }
        }
    }
}
