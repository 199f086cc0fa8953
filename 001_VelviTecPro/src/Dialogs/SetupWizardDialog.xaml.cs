using System.Windows;
using System.Windows.Controls;
using VelviTecPro.Enums;
using VelviTecPro.Helpers;
using VelviTecPro.Models;
using VelviTecPro.Properties;
using VelviTecPro.UserControls;

namespace VelviTecPro.Dialogs
{
    /// <summary>
    /// The setup wizard (VelviTecPro.exe /W). Its DataContext is the QTPWizard the step pages
    /// read; each move shows a new page for the current step. Cancel (IsCancel) writes nothing.
    /// </summary>
    public partial class SetupWizardDialog : Window
    {
        private QTPWizard _wizard;

        public SetupWizardDialog()
        {
            InitializeComponent();

            // The two steps the chooser always creates. Without a primary template the chooser
            // never rebuilds the list, and Next still reaches Finish.
            _wizard = new QTPWizard();
            _wizard.WizardSteps.Add(new QTPWizardStep { Description = "Choose the Default Template", StepType = WizardEnums.WizardStepType.ChooseTemplate });
            _wizard.WizardSteps.Add(new QTPWizardStep { Description = "Finish", StepType = WizardEnums.WizardStepType.Finish });
            _wizard.PropertyChanged += (s, e) => UpdateButtons();
            DataContext = _wizard;

            ShowCurrentStep();
        }

        /// <summary>
        /// A new page on every move, so that its Loaded handler reads the step now current. SCS
        /// steps have no page: only the heading shows.
        /// </summary>
        private void ShowCurrentStep()
        {
            QTPWizardStep step = _wizard.CurrentStep;
            StepHeader.Text = step.Description ?? (step.DataSource != null ? step.DataSource.Description : null);

            switch (step.StepType)
            {
                case WizardEnums.WizardStepType.ChooseTemplate: StepHost.Content = new ChooseTemplate_WizardStep(); break;
                case WizardEnums.WizardStepType.PROG: StepHost.Content = new Program_WizardStep(); break;
                case WizardEnums.WizardStepType.CSV: StepHost.Content = new CSV_WizardStep(); break;
                case WizardEnums.WizardStepType.KSDP: StepHost.Content = new KSDataPort_WizardStep(); break;
                case WizardEnums.WizardStepType.FLDR: StepHost.Content = new FolderDataSource_WizardStep(); break;
                case WizardEnums.WizardStepType.KSCD: StepHost.Content = new KSCustomerDisplay_WizardStep(); break;
                case WizardEnums.WizardStepType.Finish: StepHost.Content = new Finish_WizardStep(); break;
                default: StepHost.Content = null; break;
            }

            UpdateButtons();
        }

        private void UpdateButtons()
        {
            QTPWizardStep step = _wizard.CurrentStep;
            BackButton.IsEnabled = _wizard.CurrentStepIndex > 0;
            NextButton.IsEnabled = _wizard.CurrentStepIndex < _wizard.WizardSteps.Count - 1;
            FinishButton.IsEnabled = step != null && step.StepType == WizardEnums.WizardStepType.Finish;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (_wizard.MovePrevious())
                ShowCurrentStep();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (_wizard.MoveNext())
                ShowCurrentStep();
        }

        /// <summary>
        /// Saves the chosen default template and writes each program and data source the steps
        /// configured back to its own file; templates are not written. A ticked check box on the
        /// Finish page opens the default template once the wizard has closed.
        /// </summary>
        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            if (_wizard.SelectedTemplate != null)
            {
                Settings.Default.DefaultTemplate = _wizard.SelectedTemplate.TemplateFileName;
                Settings.Default.Save();
            }

            foreach (QTPWizardStep step in _wizard.WizardSteps)
            {
                // ProgramFilePath and the embedded FileName are the paths as the template
                // references them.
                if (step.Program != null)
                    TemplateHelpers.SaveQTPProgram(TemplateHelpers.ConvertProgramFolder(step.Program.ProgramFilePath), step.Program);
                if (step.DataSource != null)
                    TemplateHelpers.SaveQTPObject(TemplateHelpers.ConvertProgramFolder(step.DataSource.FileName), step.DataSource);
            }

            Finish_WizardStep finishPage = StepHost.Content as Finish_WizardStep;
            bool openTemplate = finishPage != null && finishPage.checkbox.IsChecked == true;
            MainWindow owner = Owner as MainWindow;

            DialogResult = true;

            if (openTemplate && owner != null && !string.IsNullOrEmpty(Settings.Default.DefaultTemplate))
                owner.ShowDefaultTemplateView(TemplateHelpers.ConvertTemplateFolder(Settings.Default.DefaultTemplate), null);
        }
    }
}
