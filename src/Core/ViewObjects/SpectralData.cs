using System;
using System.Collections.Generic;
using DataStorage.Schema;
using DataVectorInterfaces;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Prism.Mvvm;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One row of a results grid and its spectrum in the chart.
    /// </summary>
    public abstract class SpectralDataBase : BindableBase
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string SampleName { get; set; }

        public DataVector DataVector { get; set; }
    }

    /// <summary>
    /// One blank or sample of a nucleic acid or microarray screen. Absorbances are for a 10 mm path.
    /// </summary>
    public class NucleicAcidSpectralData : SpectralDataBase
    {
        private NucleicAcidUnitsEnum _concUnit;
        private string _species;
        private string _contaminants;
        private List<AlertMetaData> _alertMetaDataList;
        private DeconvolutionData _deconvolutionData;

        public bool IsSample { get; set; }

        /// <summary>
        /// The concentration in ng/µL.
        /// </summary>
        public double Concentration { get; set; }

        /// <summary>
        /// The concentration in ConcUnit.
        /// </summary>
        public double AvgConc => ConcUnit == NucleicAcidUnitsEnum.UgPerUl ? Concentration / 1000 : Concentration;

        public NucleicAcidUnitsEnum ConcUnit
        {
            get => _concUnit;
            set
            {
                SetProperty(ref _concUnit, value);
                RaisePropertyChanged(nameof(AvgConc));
            }
        }

        public double AvgA260280 { get; set; }

        public double AvgA260230 { get; set; }

        public double A260 { get; set; }

        public double A280 { get; set; }

        public double A230 { get; set; }

        public DyeInfo Dye1 { get; set; }

        public DyeInfo Dye2 { get; set; }

        /// <summary>
        /// The dye's concentration in the dye's unit.
        /// </summary>
        public double Dye1Concentration { get; set; }

        public double Dye2Concentration { get; set; }

        /// <summary>
        /// The absorbance at each row of the wavelength table, null where the row is empty or out of
        /// range.
        /// </summary>
        public List<double?> NucleicAcidAbsorbances { get; } = new List<double?>();

        /// <summary>
        /// The columns the sample was measured with.
        /// </summary>
        public List<string> DynamicColumns { get; set; }

        public string Species
        {
            get => _species;
            set => SetProperty(ref _species, value);
        }

        public string Contaminants
        {
            get => _contaminants;
            set => SetProperty(ref _contaminants, value);
        }

        /// <summary>
        /// Setting it always notifies, even with the same list, so its display refreshes.
        /// </summary>
        public List<AlertMetaData> AlertMetaDataList
        {
            get => _alertMetaDataList;
            set
            {
                _alertMetaDataList = value;
                RaisePropertyChanged();
            }
        }

        public DeconvolutionData DeconvolutionData
        {
            get => _deconvolutionData;
            set => SetProperty(ref _deconvolutionData, value);
        }
    }

    /// <summary>
    /// One row of the contaminant analysis: the original spectrum, the corrected one or an impurity.
    /// </summary>
    public class ContaminationSpectralData : SpectralDataBase
    {
        public string StrAvgConc { get; set; }

        public string StrAgvA260230 { get; set; }

        public string StrAgvA260280 { get; set; }

        public string StrAgvA260 { get; set; }

        public string ConcmM { get; set; }

        public string PurityConfidenceLevel { get; set; }

        public bool VectorIsValid { get; set; } = true;

        public System.Windows.Media.Brush IconColor { get; set; }
    }

    /// <summary>
    /// One row of the wavelength table. TbValue is what the box holds and Hz the wavelength used;
    /// setting either sets the other.
    /// </summary>
    public class WavelengthContainer : BindableBase
    {
        private int? _hz;
        private int? _tbValue;
        private bool _isFocus;

        public int? Hz
        {
            get => _hz;
            set
            {
                if (SetProperty(ref _hz, value))
                {
                    TbValue = value;
                }
            }
        }

        public int? TbValue
        {
            get => _tbValue;
            set
            {
                if (SetProperty(ref _tbValue, value))
                {
                    Hz = value;
                }
            }
        }

        public bool IsFocus
        {
            get => _isFocus;
            set => SetProperty(ref _isFocus, value);
        }
    }

    /// <summary>
    /// A help page for an analysis finding.
    /// </summary>
    public record WibHelpLevel(string Name, string Help);

    public class WibAnalysisResult
    {
        public string Name { get; set; }

        public List<WibHelpLevel> HelpLevels { get; set; }
    }
}
