/*
 * Specializes the oligo measure processor for RNA. It runs the shared navigation setup first, then
 * replaces the header's experiment name with the default oligo RNA name.
 */
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class oRNAMeasureProcessor : OligoBaseMeasureProcessor
    {
        public oRNAMeasureProcessor()
        {
        }

        public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            HeaderViewModel.ExperimentName = Strings.DefaultOligoRNAExperimentName;
        }
    }
}
