using RalteVia;
using RalteVia.DataSources;
using VelviTecPro.Enums;

namespace VelviTecPro.Models
{
    /// <summary>
    /// One step of the setup wizard. PROG steps carry the Program they configure, data-source
    /// steps (CSV, KSDP, FLDR, KSCD, SCS) the DataSource.
    /// </summary>
    public class QTPWizardStep
    {
        public string Description { get; set; }
        public WizardEnums.WizardStepType StepType { get; set; }
        public QTPProgram Program { get; set; }
        public GenericDataSource DataSource { get; set; }
    }
}
