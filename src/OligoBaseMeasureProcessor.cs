/*
 * Drives the oligo measurement screen used for oligo DNA and oligo RNA experiments. On navigation
 * it fills the header. If the view model's baseline wavelength is invalid, it reloads the baseline
 * flag and wavelength from ConfigurationData. SaveExperimentSetup writes those two values back,
 * and persists them, only when the wavelength is valid. ShowSetupDialog sends the current sequence
 * and baseline values to a setup dialog chosen by ApplicationType. CallBack copies whatever the
 * dialog returns into the view model's baseline fields and OligoSetup.
 */
using System;
using Prism.Regions;
using Prism.Services.Dialogs;
using EvbeRenOne.Clients.Core.Interfaces;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Common.Constants;
using Pegasus.Client.Core.ViewObjects;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class OligoBaseMeasureProcessor : NucleicAcidMeasureProcessor<NucleicAcidMeasureViewModel>
    {
        public OligoBaseMeasureProcessor()
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            HeaderViewModel.ExperimentName = ExperimentName;
            HeaderViewModel.IsSetupVisible = true;
            HeaderViewModel.SetupToolTip = Pegasus.Client.Core.Resources.Localization.Strings.HeaderOligoDNAToolTip;

            // When the view model holds an invalid wavelength, both the checked flag and the
            // wavelength come from the same ConfigurationData fields that SaveExperimentSetup
            // writes.
            if (!ConcreteViewModel.IsBaselineWavelengthValid)
            {
                ConcreteViewModel.IsBaselineCorrectionChecked = ConfigurationData.BaselineCorrectionCustomFactor;
                ConcreteViewModel.BaselineCorrectionWavelength = ConfigurationData.BaselineWavelengthCustomFactor;
            }
        }

        public override void SaveExperimentSetup()
        {
            // Returning early keeps an invalid wavelength out of ConfigurationData and the
            // database. A valid one replaces both stored fields before SaveToDatabase persists
            // them.
            if (!ConcreteViewModel.IsBaselineWavelengthValid)
            {
                return;
            }

            ConfigurationData.BaselineCorrectionCustomFactor = ConcreteViewModel.IsBaselineCorrectionChecked;
            ConfigurationData.BaselineWavelengthCustomFactor = ConcreteViewModel.BaselineCorrectionWavelength;
            ConfigurationData.SaveToDatabase();
        }

        public override void ShowSetupDialog()
        {
            // The flag is false while the dialog is being opened and becomes true once the show
            // call returns, whatever button the user pressed.
            IsSetupCompleted = false;
            // Only the sequence and the baseline values are sent out; CallBack also reads derived
            // keys such as Factor and MolWeight if the dialog returns them.
            var dialogParameters = new DialogParameters
            {
                { "Sequence", ConcreteViewModel.OligoSetup.Sequence },
                { "BaselineCorrection", ConcreteViewModel.IsBaselineCorrectionChecked },
                { "BaselineCorrectionWavelength", ConcreteViewModel.BaselineCorrectionWavelength }
            };

            // ApplicationType is compared exactly. Any value other than oDNA or oRNA opens no
            // dialog, yet IsSetupCompleted still becomes true.
            if (ConcreteViewModel.ApplicationType == "oDNA")
            {
                DialogService.ShowOligoDNASetupDialog(dialogParameters, CallBack);
            }
            else if (ConcreteViewModel.ApplicationType == "oRNA")
            {
                DialogService.ShowOligoRNASetupDialog(dialogParameters, CallBack);
            }
            IsSetupCompleted = true;
        }

        protected void CallBack(IDialogResult result)
        {
            // Receive dialog window result
            if (result.Result == ButtonResult.OK)
            {
                // Nothing changes unless the result is OK. Each key is applied only when the
                // returned parameters contain it, so values the dialog leaves out keep their
                // current setting.
                IDialogParameters dialogParameters = result.Parameters;
                // Configure dialog-entered oligo parameters
                if (dialogParameters.TryGetValue<String>("Sequence", out String strSequence))
                {
                    ConcreteViewModel.OligoSetup.Sequence = strSequence;
                }
                if (dialogParameters.TryGetValue<bool>("BaselineCorrection", out bool fBaselineCorrectionChecked))
                {
                    ConcreteViewModel.IsBaselineCorrectionChecked = fBaselineCorrectionChecked;
                }
                if (dialogParameters.TryGetValue<float>("BaselineCorrectionWavelength", out float fBaselineCorrectionWavelength))
                {
                    ConcreteViewModel.BaselineCorrectionWavelength = fBaselineCorrectionWavelength;
                }
                if (dialogParameters.TryGetValue<double>("Factor", out double dFactor))
                {
                    // Factor arrives as a double and is narrowed to float for OligoSetup.
                    ConcreteViewModel.OligoSetup.Factor = (float)dFactor;
                }
                if (dialogParameters.TryGetValue<int>("BaseCount", out int nBaseCount))
                {
                    ConcreteViewModel.OligoSetup.BaseCount = nBaseCount;
                }
                if (dialogParameters.TryGetValue<double>("MolWeight", out double dMolWeight))
                {
                    ConcreteViewModel.OligoSetup.MolWeight = dMolWeight;
                }
                if (dialogParameters.TryGetValue<long>("MolarExtCoeff", out long lMolarExtCoeff))
                {
                    ConcreteViewModel.OligoSetup.MolarExtCoeff = lMolarExtCoeff;
                }
                if (dialogParameters.TryGetValue<double>("PerGC", out double dPerGC))
                {
                    ConcreteViewModel.OligoSetup.PerGC = dPerGC;
                }
            }
        }
    }
}
