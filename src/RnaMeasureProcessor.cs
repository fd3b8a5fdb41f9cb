namespace Pegasus.Client.Modules.NucleicAcid
{
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Resources.Localization;
    using Prism.Regions;

    /// <summary>
    /// This is the concrete class for the measureProcessor for RnaMeasureViewModel
    /// </summary>
    public class RnaMeasureProcessor : NucleicAcidMeasureProcessor<NucleicAcidMeasureViewModel>
    {
        /// <summary>
        /// Save experiment setup parameters to databse.
        /// </summary>
        public override void SaveExperimentSetup()
        {
            // An invalid wavelength skips the whole save, so the stored checkbox state and
            // wavelength always change together or not at all.
            if (!ConcreteViewModel.IsBaselineWavelengthValid)
            {
                return;
            }

            ConfigurationData.BaselineCorrectionRna = ConcreteViewModel.IsBaselineCorrectionChecked;

            ConfigurationData.BaselineWavelengthRna = ConcreteViewModel.BaselineCorrectionWavelength;

            // Both RNA fields are written to the configuration first, so one database save stores
            // them together.
            ConfigurationData.SaveToDatabase();
        }

        /// <summary>
        /// OnNavigatedTo is triggered by the Prism framework when the ContentRegion gets
        /// switched to this class.
        /// </summary>
        /// <param name="navigationContext">NavigationContext object.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The experiment name is reset to the RNA default on every navigation to this screen.
            HeaderViewModel.ExperimentName = Strings.DefaultRNAExperimentName;

            // First time pre-set baseline correction.
            if (!ConcreteViewModel.IsBaselineWavelengthValid)
            {
                // The saved RNA settings are copied in only when the current wavelength is not
                // valid.
                ConcreteViewModel.IsBaselineCorrectionChecked = ConfigurationData.BaselineCorrectionRna;
                ConcreteViewModel.BaselineCorrectionWavelength = ConfigurationData.BaselineWavelengthRna;
            }
            else
            {
                ConcreteViewModel.BaselineCorrectionWavelength = 340;
            }

            // The concentration factor is set to 40 on every navigation, replacing any earlier
            // value.
            ConcreteViewModel.Factor = 40f;
        }
    }
}
