/*
 * Final wizard step control that binds itself to the whole wizard model. On load it scans the
 * application's windows for a SetupWizardDialog and takes that dialog's DataContext as the wizard.
 */
using VelviTecPro.Dialogs;
using VelviTecPro.Models;
using System.Windows.Controls;
using System.Windows;

namespace VelviTecPro.UserControls
{
    /// <summary>
    /// Interaction logic for finish_wizardstep.xaml
    /// </summary>
    public partial class Finish_WizardStep : UserControl
    {
        private QTPWizard _wizard;

        public Finish_WizardStep()
        {
            InitializeComponent();
        }

        private void FinishWizardStep_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var window in App.Current.Windows)
            {
                if (window.GetType() == typeof(SetupWizardDialog))
                {   var wiz = (SetupWizardDialog) window;
                    _wizard = (QTPWizard)wiz.DataContext;
                }
            }

            // With no dialog found, the control keeps its inherited DataContext.
            if (_wizard == null) return;
            DataContext = _wizard;
        }
    }
}
