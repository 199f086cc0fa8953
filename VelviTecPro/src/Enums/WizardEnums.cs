namespace VelviTecPro.Enums
{
    public static class WizardEnums
    {
        /// <summary>
        /// The kind of page a setup wizard step shows. None (the default of a new step) gets no
        /// step; SCS gets a step but no page.
        /// </summary>
        public enum WizardStepType
        {
            None,
            ChooseTemplate,
            PROG,
            CSV,
            KSDP,
            FLDR,
            KSCD,
            SCS,
            Finish
        }
    }
}
