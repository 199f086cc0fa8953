/*
 * Holds one template's file name, display name, description and monitor number for the template
 * chooser list.
 */
namespace VelviTecPro.ViewModels
{
    public class TemplateViewModel
    {
        public TemplateViewModel()
        {
        }

        public string TemplateFileName { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public int MonitorNumber { get; set; }
    }
}
