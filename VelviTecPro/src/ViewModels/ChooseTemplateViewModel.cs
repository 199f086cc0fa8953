using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VelviTecPro.ViewModels
{
    /// <summary>
    /// DataContext of the template chooser: the primary templates of the templates folder, in
    /// the order shown, and the one selected.
    /// </summary>
    public class ChooseTemplateViewModel : INotifyPropertyChanged
    {
        private TemplateViewModel _selectedTemplate;

        public ChooseTemplateViewModel()
        {
            AllTemplates = new ObservableCollection<TemplateViewModel>();
        }

        public ObservableCollection<TemplateViewModel> AllTemplates { get; private set; }

        public TemplateViewModel SelectedTemplate
        {
            get { return _selectedTemplate; }
            set { _selectedTemplate = value; OnPropertyChanged("SelectedTemplate"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
