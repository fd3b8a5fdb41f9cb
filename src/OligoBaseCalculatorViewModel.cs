/*
 * Backs the oligo calculator dialog: each change to the base sequence recalculates percent GC,
 * molecular weight, molar extinction coefficient, concentration factor and base count through
 * OligoCalcCmd. The dialog opens with a sequence and baseline settings taken from its parameters.
 * Bases can be appended one at a time through AddToSequenceCommand. Closing returns the sequence,
 * the baseline settings and all calculated values as an OK result.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using Pegasus.Client.Core.CommonUI.Dialogs;
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Resources.Localization;
    using Prism.Commands;
    using Prism.Services.Dialogs;

    public class OligoBaseCalculatorViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Passed to OligoCalcCmd on every calculation; because it is protected, a derived dialog
        /// can assign a different type.
        /// </summary>
        protected string NucleicAcidType = "DNA";

        private double _factor;
        private double _molWeight;
        private int _baseCount;
        private long _molarExtCoeff;
        private double _perGC;
        private string _sequence;
        private bool _isBaselineCorrectionChecked = true;
        private float _baselineCorrectionWavelength;
        /// <summary>
        /// The localized range message is formatted once, with 220 and 350 as its bounds.
        /// </summary>
        private string _baseLineOutOfRange = string.Format(Strings.EnterWavelengthRange, 220, 350);

        public DelegateCommand<string> AddToSequenceCommand { get; set; }

        public double Factor
        {
            get => _factor;
            set => SetProperty(ref _factor, value);
        }

        public double MolWeight
        {
            get => _molWeight;
            set => SetProperty(ref _molWeight, value);
        }

        public int BaseCount
        {
            get => _baseCount;
            set => SetProperty(ref _baseCount, value);
        }

        public long MolarExtCoeff
        {
            get => _molarExtCoeff;
            set => SetProperty(ref _molarExtCoeff, value);
        }

        public double PerGC
        {
            get => _perGC;
            set => SetProperty(ref _perGC, value);
        }

        public string Sequence
        {
            get => _sequence;
            set
            {
                // The value is stored before the close command re-evaluates and before Calculate
                // reads Sequence, so each edit refreshes every result at once.
                SetProperty(ref _sequence, value);
                CloseDialogCommand.RaiseCanExecuteChanged();
                this.Calculate();
            }
        }

        public bool IsBaselineCorrectionChecked
        {
            get => _isBaselineCorrectionChecked;
            set => SetProperty(ref _isBaselineCorrectionChecked, value);
        }

        public float BaselineCorrectionWavelength
        {
            get => _baselineCorrectionWavelength;
            set => SetProperty(ref _baselineCorrectionWavelength, value);
        }

        public string BaseLineOutOfRange
        {
            get => _baseLineOutOfRange;
            set => SetProperty(ref _baseLineOutOfRange, value);
        }

        public OligoBaseCalculatorViewModel()
        {
            // These ProteinBaseline configuration values replace the field defaults.
            // OnDialogOpened later replaces the checkbox value and, when one is passed, the
            // wavelength.
            IsBaselineCorrectionChecked = ConfigurationData.ProteinBaselineCorrection;
            BaselineCorrectionWavelength = ConfigurationData.ProteinBaselineWavelength;

            AddToSequenceCommand = new DelegateCommand<string>(AddToSequence);
        }

        private void AddToSequence(string newBase)
        {
            // A null sequence concatenates as empty, so adding "A" to an empty dialog gives "A".
            // The change goes through the Sequence setter.
            this.Sequence += newBase;
            this.Calculate();
        }

        private void Calculate()
        {
            // Both inputs are set before CalculateOligoProperties runs, and the five results are
            // read only afterwards and copied into bindable properties.
            OligoCalcCmd.OligoSequence = Sequence;
            OligoCalcCmd.NucleicAcidType = NucleicAcidType;
            OligoCalcCmd.CalculateOligoProperties();
            PerGC = OligoCalcCmd.PercentGC;
            MolWeight = OligoCalcCmd.MolecularWeight;
            MolarExtCoeff = OligoCalcCmd.ExtinctionCoefficient;
            Factor = OligoCalcCmd.ConcentrationFactor;
            BaseCount = OligoCalcCmd.TotalNumBases;
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing "Sequence" parameter leaves seq null, which becomes the Sequence value;
            // the setter already recalculates once here.
            parameters.TryGetValue("Sequence", out string seq);
            this.Sequence = seq;

            // If the "BaselineCorrection" flag is missing, baseline correction is off. Without a
            // wavelength the constructor default stays.
            IsBaselineCorrectionChecked = parameters.TryGetValue("BaselineCorrection", out bool isBaselineCorrectionChecked) && isBaselineCorrectionChecked;
            if (parameters.TryGetValue("BaselineCorrectionWavelength", out float bslCorrectionWavelength))
            {
                this.BaselineCorrectionWavelength = bslCorrectionWavelength;
            }

            // Recalculates again after the baseline values are applied, then re-evaluates whether
            // the dialog can close.
            Calculate();
            this.CloseDialogCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns OK whatever the parameter, carrying every input and result under fixed keys. The
        /// opener must read them with matching names and types, for example "MolarExtCoeff" as long
        /// and "BaselineCorrectionWavelength" as float.
        /// </summary>
        protected override DialogResult CreateResult(string parameter)
        {
            var result = new DialogParameters
            {
                { "Sequence", Sequence },
                { "BaselineCorrection", IsBaselineCorrectionChecked },
                { "BaselineCorrectionWavelength", BaselineCorrectionWavelength },
                { "Factor", Factor },
                { "MolWeight", MolWeight },
                { "BaseCount", BaseCount },
                { "MolarExtCoeff", MolarExtCoeff },
                { "PerGC", PerGC }
            };
            return new DialogResult(ButtonResult.OK, result);
        }
    }
}
