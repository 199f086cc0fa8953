using System.Collections.Generic;
using System.Linq;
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
    /// read; each step keeps its page, so Back and Next show the edits made on it. Cancel
    /// (IsCancel) writes nothing.
    /// </summary>
    public partial class SetupWizardDialog : Window
    {
        private QTPWizard _wizard;
        private ChooseTemplate_WizardStep _chooserPage;
        private readonly Dictionary<QTPWizardStep, UserControl> _pages = new Dictionary<QTPWizardStep, UserControl>();
        private UserControl _currentPage;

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
        /// Shows the current step's page. A step not shown yet gets a new page, whose Loaded
        /// handler reads the step now current; a step shown before gets its page again. Pages
        /// stay loaded, only hidden, so the chooser's Loaded handler does not select the saved
        /// default again and rebuild the steps. The chooser rebuilds its own step, so its one page
        /// is kept apart. SCS steps have no page: only the heading shows.
        /// </summary>
        private void ShowCurrentStep()
        {
            QTPWizardStep step = _wizard.CurrentStep;
            StepHeader.Text = step.Description ?? (step.DataSource != null ? step.DataSource.Description : null);

            // The pages of steps that the chooser has replaced go.
            foreach (QTPWizardStep gone in _pages.Keys.Where(s => !_wizard.WizardSteps.Contains(s)).ToList())
            {
                StepHost.Children.Remove(_pages[gone]);
                _pages.Remove(gone);
            }

            if (step.StepType == WizardEnums.WizardStepType.ChooseTemplate)
                _currentPage = _chooserPage ?? (_chooserPage = new ChooseTemplate_WizardStep());
            else if (!_pages.TryGetValue(step, out _currentPage))
            {
                switch (step.StepType)
                {
                    case WizardEnums.WizardStepType.PROG: _currentPage = new Program_WizardStep(); break;
                    case WizardEnums.WizardStepType.CSV: _currentPage = new CSV_WizardStep(); break;
                    case WizardEnums.WizardStepType.KSDP: _currentPage = new KSDataPort_WizardStep(); break;
                    case WizardEnums.WizardStepType.FLDR: _currentPage = new FolderDataSource_WizardStep(); break;
                    case WizardEnums.WizardStepType.KSCD: _currentPage = new KSCustomerDisplay_WizardStep(); break;
                    case WizardEnums.WizardStepType.Finish: _currentPage = new Finish_WizardStep(); break;
                    default: _currentPage = null; break;
                }
                if (_currentPage != null)
                    _pages[step] = _currentPage;
            }

            foreach (UIElement page in StepHost.Children)
                page.Visibility = Visibility.Collapsed;
            if (_currentPage != null)
            {
                _currentPage.Visibility = Visibility.Visible;
                if (!StepHost.Children.Contains(_currentPage))
                    StepHost.Children.Add(_currentPage);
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

            Finish_WizardStep finishPage = _currentPage as Finish_WizardStep;
            bool openTemplate = finishPage != null && finishPage.checkbox.IsChecked == true;
            MainWindow owner = Owner as MainWindow;

            DialogResult = true;

            if (openTemplate && owner != null && !string.IsNullOrEmpty(Settings.Default.DefaultTemplate))
                owner.ShowDefaultTemplateView(TemplateHelpers.ConvertTemplateFolder(Settings.Default.DefaultTemplate), null);
        }
    }
}
