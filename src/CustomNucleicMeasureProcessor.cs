/*
 * Drives the custom-factor nucleic acid measurement screen on top of the generic measure
 * processor. On navigation it sets the header for the custom-factor experiment, fills in the
 * baseline settings and shows the stored custom factor. The setup dialog is opened with the
 * current factor. Its callback writes any returned factor to GlobalSettings, the view model and
 * storage. SaveExperimentSetup persists the baseline choices to ConfigurationData.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using Pegasus.Client.Core.CommonUI.Dialogs;
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Client.Core.ViewObjects;
    using Prism.Regions;
    using Prism.Services.Dialogs;

    public class CustomNucleicMeasureProcessor : NucleicAcidMeasureProcessor<NucleicAcidMeasureViewModel>
    {
        public override void SaveExperimentSetup()
        {
            // An invalid baseline wavelength ends the save early, so neither baseline value
            // reaches ConfigurationData and nothing is written to the database.
            if (!this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                return;
            }

            ConfigurationData.BaselineCorrectionCustomFactor = this.ConcreteViewModel.IsBaselineCorrectionChecked;
            ConfigurationData.BaselineWavelengthCustomFactor = this.ConcreteViewModel.BaselineCorrectionWavelength;
            ConfigurationData.SaveToDatabase();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            this.HeaderViewModel.ExperimentName = Strings.DefaultCustomFactorExperimentName;

            this.HeaderViewModel.IsSetupVisible = true;
            this.HeaderViewModel.SetupToolTip = Strings.HeaderCustomFactorToolTip;

            // When the wavelength is invalid, both baseline settings are restored from the saved
            // custom-factor configuration. Otherwise the wavelength is reset to 340 and the
            // checkbox keeps its current state.
            if (!this.ConcreteViewModel.IsBaselineWavelengthValid)
            {
                this.ConcreteViewModel.IsBaselineCorrectionChecked = ConfigurationData.BaselineCorrectionCustomFactor;
                this.ConcreteViewModel.BaselineCorrectionWavelength = ConfigurationData.BaselineWavelengthCustomFactor;
            }
            else
            {
                this.ConcreteViewModel.BaselineCorrectionWavelength = 340.0f;
            }

            this.ViewModel.Factor = GlobalSettings.CustomFactor;
        }

        public override void ShowSetupDialog()
        {
            // IsSetupCompleted is false only while ShowCustomFactorSetupDialog runs, and it is set
            // back to true as soon as that call returns.
            this.IsSetupCompleted = false;
            DialogParameters parameters = new DialogParameters { { "Factor", GlobalSettings.CustomFactor } };
            this.DialogService.ShowCustomFactorSetupDialog(parameters, this.CallBack);
            this.IsSetupCompleted = true;
        }

        private void CallBack(IDialogResult result)
        {
            // A result without a "Factor" key leaves the current factor, the view model and the
            // saved settings untouched.
            if (result.Parameters.ContainsKey("Factor"))
            {
                GlobalSettings.CustomFactor = result.Parameters.GetValue<float>("Factor");
                this.ViewModel.Factor = GlobalSettings.CustomFactor;
                GlobalSettings.Save();
            }
        }
    }
}
