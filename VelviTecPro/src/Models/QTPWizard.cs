using System.Collections.ObjectModel;
using System.ComponentModel;
using VelviTecPro.ViewModels;

namespace VelviTecPro.Models
{
    /// <summary>
    /// The setup wizard's state, the DataContext of SetupWizardDialog. The template chooser
    /// rebuilds WizardSteps while it is shown, so the current step is kept as a position, not as
    /// a step object.
    /// </summary>
    public class QTPWizard : INotifyPropertyChanged
    {
        private int _currentStepIndex;

        public QTPWizard()
        {
            WizardSteps = new ObservableCollection<QTPWizardStep>();
            WizardSteps.CollectionChanged += (s, e) => OnPropertyChanged("CurrentStep");
        }

        public ObservableCollection<QTPWizardStep> WizardSteps { get; private set; }

        /// <summary>
        /// Null until a template is chosen, and while no primary template exists.
        /// </summary>
        public TemplateViewModel SelectedTemplate { get; set; }

        public int CurrentStepIndex
        {
            get { return _currentStepIndex; }
            private set
            {
                _currentStepIndex = value;
                OnPropertyChanged("CurrentStepIndex");
                OnPropertyChanged("CurrentStep");
            }
        }

        /// <summary>
        /// The step at CurrentStepIndex, or null when that position holds no step.
        /// </summary>
        public QTPWizardStep CurrentStep
        {
            get
            {
                if (_currentStepIndex >= 0 && _currentStepIndex < WizardSteps.Count)
                    return WizardSteps[_currentStepIndex];
                return null;
            }
        }

        /// <summary>
        /// Moves to the next step; returns false, without moving, on the last step.
        /// </summary>
        public bool MoveNext()
        {
            if (_currentStepIndex >= WizardSteps.Count - 1)
                return false;
            CurrentStepIndex = _currentStepIndex + 1;
            return true;
        }

        /// <summary>
        /// Moves to the previous step; returns false, without moving, on the first step.
        /// </summary>
        public bool MovePrevious()
        {
            if (_currentStepIndex <= 0)
                return false;
            CurrentStepIndex = _currentStepIndex - 1;
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
