/*
 * Wizard step that lists primary templates and rebuilds the wizard's step list around the chosen
 * one. On load it finds the open SetupWizardDialog and takes the QTPWizard from its DataContext.
 * It then fills a ChooseTemplateViewModel from the .qtt files in the templates folder and binds to
 * it. Each combo box selection is copied to the wizard, the template file is read for its programs
 * and data sources, and AddWizardSteps replaces the wizard's steps. The previous and next buttons
 * only move the combo box index, so they go through the same selection path.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using RalteVia.DataSources;
using VelviTecPro.Dialogs;
using VelviTecPro.Enums;
using VelviTecPro.Helpers;
using VelviTecPro.Models;
using VelviTecPro.Properties;
using VelviTecPro.ViewModels;
using RalteVia;
using Point = System.Windows.Point;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for ChooseTemplate_WizardStep.xaml
    /// </summary>
    public partial class ChooseTemplate_WizardStep : UserControl
    {
        /// <summary>
        /// Wizard state held by the dialog; it is set on load and stays null if no
        /// SetupWizardDialog is open.
        /// </summary>
        private QTPWizard _wizard;
        private ChooseTemplateViewModel vm;

        public ChooseTemplate_WizardStep()
        {
            InitializeComponent();
        }

        private void ChooseDefaultTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = null;
            // If several SetupWizardDialog windows are open, the last one enumerated supplies the
            // wizard.
            foreach (Window wnd in Application.Current.Windows)
                if (wnd.GetType() == typeof(SetupWizardDialog))
                {
                    window = (SetupWizardDialog)wnd;
                    _wizard = (QTPWizard)window.DataContext;
                }

            // Without a wizard, no templates are loaded and the DataContext stays unset.
            if (_wizard == null) return;

            LoadTemplates();

            //Setup binding to the template view model
            DataContext = vm;

        }

        private void LoadTemplates()
        {
            // A fresh view model is built on each load, so repeated loads do not duplicate
            // templates.
            vm = new ChooseTemplateViewModel();
            //Load all templates from the templates directory
            string folder = Settings.Default.TemplatesFolder;
            // A missing folder yields an empty list rather than an error.
            if (Directory.Exists(folder))
            {
                List<string> files = Directory.GetFiles(folder, "*.qtt").ToList();
                //Natural sort the file names
                files = files.OrderBy(t => t, new NaturalComparer()).ToList();

                //Load all primary templates into the viewmodel
                foreach (string s in files)
                {
                    QTPTemplate template = TemplateHelpers.QTPTemplateFromFileName(s);
                    // Files that do not load as templates are skipped, and so are non-primary
                    // templates.
                    if (template != null && template.Default_IsPrimary)
                    {
                        TemplateViewModel tvm = new TemplateViewModel()
                            {
                                TemplateFileName = template.FileName,
                                TemplateName = Path.GetFileNameWithoutExtension(template.FileName),
                                TemplateDescription = template.Description,
                                MonitorNumber = template.Default_Monitor,
                            };
                        vm.AllTemplates.Add(tvm);

                    }
                }
            }

            // Preselects the first template; SelectedTemplate stays null when the list is empty.
            if (vm.AllTemplates.Count != 0)
                vm.SelectedTemplate = vm.AllTemplates[0];
        }

        private void ChooseTemplateComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            //Select the Template thats currently selected as the default
            ComboBox cb = sender as ComboBox;
            // Matches file names against the configured default after folder conversion. The first
            // match wins, and with no match index 0 is chosen.
            TemplateViewModel currentDefault = vm.AllTemplates.Where(t => t.TemplateFileName == TemplateHelpers.ConvertTemplateFolder(Settings.Default.DefaultTemplate)).FirstOrDefault();
            if (currentDefault != null)
                cb.SelectedItem = currentDefault;
            else
                cb.SelectedIndex = 0; //Default Selection
        }

        private void ChooseTemplateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box index is used directly as an index into AllTemplates, so the combo box
            // must list the templates in the same order. An index of -1, as when nothing is
            // selected, is ignored.
            if (ChooseTemplateComboBox.SelectedIndex >= 0 && ChooseTemplateComboBox.SelectedIndex < vm.AllTemplates.Count)
            {
                //Assign the new template 
                vm.SelectedTemplate = vm.AllTemplates[ChooseTemplateComboBox.SelectedIndex];
                _wizard.SelectedTemplate = vm.SelectedTemplate;

                TemplateInfo templateInfo = new TemplateInfo();
                QTPTemplate template = TemplateHelpers.QTPTemplateFromFileName(vm.SelectedTemplate.TemplateFileName);
                TemplateHelpers.GetTemplateInfo(template, templateInfo);

                AddWizardSteps(templateInfo);

            }
        }

        /// <summary>
        /// Stops at the first item. The index change raises SelectionChanged, which rebuilds the
        /// wizard steps.
        /// </summary>
        private void PreviousTemplate_Click(object sender, RoutedEventArgs e)
        {
            //Go to the previous listed template 
            if (ChooseTemplateComboBox.SelectedIndex > 0)
                ChooseTemplateComboBox.SelectedIndex--;
        }

        /// <summary>
        /// Stops at the last item, so the index stays within AllTemplates.
        /// </summary>
        private void NextTemplate_Click(object sender, RoutedEventArgs e)
        {
            //Goto the next listed template 
            if (ChooseTemplateComboBox.SelectedIndex < vm.AllTemplates.Count - 1)
                ChooseTemplateComboBox.SelectedIndex++;
        }

        /// <summary>
        /// Replaces every step. ChooseTemplate and Finish are added first, and each new step is
        /// inserted just before the last entry, so programs and then data sources keep their own
        /// order ahead of Finish. For example, two programs A and B and one CSV source give
        /// ChooseTemplate, A, B, CSV, Finish.
        /// </summary>
        private void AddWizardSteps(TemplateInfo templateInfo)
        {
            _wizard.WizardSteps.Clear();
            //these are the last two in the list
            _wizard.WizardSteps.Add(new QTPWizardStep { Description = "Choose the Default Template", StepType = WizardEnums.WizardStepType.ChooseTemplate});
            _wizard.WizardSteps.Add(new QTPWizardStep { Description = "Finish", StepType = WizardEnums.WizardStepType.Finish }); //Last Step

            foreach (QTPProgram program in templateInfo.Programs)
            {
                //Add all the configurable programs second to last
                QTPWizardStep p = new QTPWizardStep();
                p.Program = program;
                p.StepType = WizardEnums.WizardStepType.PROG;
                _wizard.WizardSteps.Insert(_wizard.WizardSteps.Count - 1, p);
            }

            //Items in the array are current datasource
            foreach (GenericDataSource dataSource in templateInfo.Datasources)
            {
                QTPWizardStep p = new QTPWizardStep();
                p.DataSource = dataSource;
                //Assign the correct step type
                switch (dataSource.Type.ToUpper())
                {
                    case "CSV": p.StepType = WizardEnums.WizardStepType.CSV; break;
                    case "KSDP": p.StepType = WizardEnums.WizardStepType.KSDP; break;
                    case "FLDR": p.StepType = WizardEnums.WizardStepType.FLDR; break;
                    case "KSCD": p.StepType = WizardEnums.WizardStepType.KSCD; break;
                    case "SCS": p.StepType = WizardEnums.WizardStepType.SCS; break;
                }

                // A data source whose type is not one of the five listed keeps the step's initial
                // type and is added only if that type is not None.
                if (p.StepType != WizardEnums.WizardStepType.None)
                    _wizard.WizardSteps.Insert(_wizard.WizardSteps.Count - 1, p);

            }
        }
    }
}
