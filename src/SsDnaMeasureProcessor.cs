/*
 * Adapts the shared nucleic acid measure processor to single-stranded DNA. Entering the page sets
 * the default experiment name, sets the baseline correction values and fixes the concentration
 * factor at 33. Saving writes the baseline values to the ssDNA-specific configuration fields and
 * persists them to the database.
 */
using Prism.Regions;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class SsDnaMeasureProcessor : NucleicAcidMeasureProcessor<NucleicAcidMeasureViewModel>
    {
        public override void SaveExperimentSetup()
        {
            // Nothing is written unless the view model reports the wavelength as valid, so the
            // stored ssDNA settings survive an invalid entry.
            if (this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                ConfigurationData.BaselineCorrectionSsDna = this.ConcreteViewModel.IsBaselineCorrectionChecked;
                ConfigurationData.BaselineWavelengthSsDna = this.ConcreteViewModel.BaselineCorrectionWavelength;
                ConfigurationData.SaveToDatabase();
            }
        }
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            HeaderViewModel.ExperimentName = Pegasus.Client.Core.Resources.Localization.Strings.DefaultSSDNAExperimentName;
            // When the current wavelength is not valid, the stored ssDNA baseline settings are
            // loaded; otherwise the wavelength is set to 340.
            if (!this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                this.ConcreteViewModel.IsBaselineCorrectionChecked = ConfigurationData.BaselineCorrectionSsDna;
                this.ConcreteViewModel.BaselineCorrectionWavelength = ConfigurationData.BaselineWavelengthSsDna;
            }
            else
            {
                this.ConcreteViewModel.BaselineCorrectionWavelength = 340f;
            }
            // Applied after the base navigation call, so 33 is the factor each time this page is
            // entered.
            this.ConcreteViewModel.Factor = 33f;
        }
    }
}
