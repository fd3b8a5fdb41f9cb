/*
 * A measure processor for the oligo flow. On navigation it runs the base oligo logic and then sets
 * the header's experiment name to the localized default oligo DNA name. OligoSetup is a bindable
 * holder of oligo parameters: factor, molecular weight, base count, molar extinction coefficient,
 * GC percentage and sequence.
 */
using Pegasus.Client.Core.Resources.Localization;
using Prism.Regions;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    /// Manages the general flow of Measure with calculated measurement methods.
    /// </summary>
    public class oDNAMeasureProcessor : OligoBaseMeasureProcessor
    {
        public oDNAMeasureProcessor()
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The name is assigned after the base navigation call, so it overrides any name set
            // during that call.
            HeaderViewModel.ExperimentName = Strings.DefaultOligoDNAExperimentName;
        }
    }

    /// <summary>
    /// Each setter goes through Prism's SetProperty, which stores the value and raises
    /// PropertyChanged only when the value differs from the current one.
    /// </summary>
    public class OligoSetup : Prism.Mvvm.BindableBase
    {
        private double _factor; // Oligo factor
        public double Factor
        {
            get { return _factor; }
            set { SetProperty(ref _factor, value); }
        }

        private double _molWeight; // Molecular Weight
        public double MolWeight
        {
            get { return _molWeight; }
            set { SetProperty(ref _molWeight, value); }
        }

        private int _baseCount;
        public int BaseCount
        {
            get { return _baseCount; }
            set { SetProperty(ref _baseCount, value); }
        }
        
        private long _molarExtCoeff;
        public long MolarExtCoeff
        {
            get { return _molarExtCoeff; }
            set { SetProperty(ref _molarExtCoeff, value); }
        }

        private double _perGC;
        public double PerGC
        {
            get { return _perGC; }
            set { SetProperty(ref _perGC, value); }
        }

        /// <summary>
        /// Sequence starts empty rather than null, so readers can take its length without a null
        /// check.
        /// </summary>
        private string _sequence = string.Empty;
        public string Sequence
        {
            get { return _sequence; }
            set { SetProperty(ref _sequence, value); }
        }
    }

}
