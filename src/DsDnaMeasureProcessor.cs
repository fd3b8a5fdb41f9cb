/*
 * Adapts the shared nucleic acid measure processor to double-stranded DNA. Entering the page sets
 * the default experiment name, sets the baseline correction values and fixes the concentration
 * factor at 50. Saving writes the baseline values to the DNA-specific configuration fields and
 * persists them to the database.
 */
using Prism.Regions;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class DsDnaMeasureProcessor : NucleicAcidMeasureProcessor<NucleicAcidMeasureViewModel>
    {
        public override void SaveExperimentSetup()
        {
            // Values are saved only when the view model reports the wavelength as valid, so an
            // invalid entry leaves the stored DNA settings as they were.
            if (this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                ConfigurationData.BaselineCorrectionDna = this.ConcreteViewModel.IsBaselineCorrectionChecked;
                ConfigurationData.BaselineWavelengthDna = this.ConcreteViewModel.BaselineCorrectionWavelength;
                ConfigurationData.SaveToDatabase();
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            HeaderViewModel.ExperimentName = Pegasus.Client.Core.Resources.Localization.Strings.DefaultDSDNAExperimentName;
            // When the current wavelength is not valid, the stored DNA baseline settings are
            // loaded; otherwise the wavelength is set to 340.
            if (!this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                this.ConcreteViewModel.IsBaselineCorrectionChecked = ConfigurationData.BaselineCorrectionDna;
                this.ConcreteViewModel.BaselineCorrectionWavelength = ConfigurationData.BaselineWavelengthDna;
            }
            else
            {
                this.ConcreteViewModel.BaselineCorrectionWavelength = 340f;
            }
            // Set after the base navigation call, so 50 is the factor each time this page is
            // entered.
            this.ConcreteViewModel.Factor = 50f;
        }
    }
}
