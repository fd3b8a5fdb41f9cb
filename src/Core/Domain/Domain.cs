using System.Collections.Generic;
using System.Linq;
using Pegasus.Common.Constants;
using Prism.Mvvm;

namespace Pegasus.Client.Core.Domain
{
    public class NucleicAcidUnit
    {
        public NucleicAcidUnitsEnum UnitId { get; set; }

        public string UnitName { get; set; }
    }

    /// <summary>
    /// An optional column of the results grid, which the user checks to show.
    /// </summary>
    public class DynamicColumn : BindableBase
    {
        private bool _isChecked;

        public string ColumnName { get; set; }

        public int Order { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }

    public class MicroArrayType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double Epsilon1000 { get; set; }

        public double ExtCoeff { get; set; }

        public double MWkda { get; set; }

        public bool IsMolar { get; set; }

        public MicroArrayTypeEnum Type { get; set; }
    }

    public class Dye
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Molar extinction coefficient at the dye's wavelength, in 1/(M cm).
        /// </summary>
        public double Coefficient { get; set; }

        public double WaveLength { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// The share of the dye's absorbance that it adds at 260 nm.
        /// </summary>
        public double Correction260 { get; set; }

        public double Correction280 { get; set; }

        public bool IsLocked { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Where a default dye stands among the defaults.
        /// </summary>
        public int Sequence { get; set; }
    }

    public static class DomainHelper
    {
        private static readonly List<NucleicAcidUnit> NucleicAcidUnits = new List<NucleicAcidUnit>
        {
            new NucleicAcidUnit { UnitId = NucleicAcidUnitsEnum.NgPerUl, UnitName = "ng/µL" },
            new NucleicAcidUnit { UnitId = NucleicAcidUnitsEnum.UgPerUl, UnitName = "µg/µL" },
            new NucleicAcidUnit { UnitId = NucleicAcidUnitsEnum.UgPerMl, UnitName = "µg/mL" }
        };

        public static List<NucleicAcidUnit> GetNucleicAcidUnits() => NucleicAcidUnits.ToList();

        public static NucleicAcidUnit GetNucleicAcidUnitById(NucleicAcidUnitsEnum unitId) => NucleicAcidUnits.First(u => u.UnitId == unitId);

        /// <summary>
        /// The optional absorbance columns of a nucleic acid results grid; each call gives new
        /// columns, so one screen's choices do not reach another's.
        /// </summary>
        public static List<DynamicColumn> GetNucleicAcidDynamicColumns(string applicationType)
        {
            return new List<DynamicColumn>
            {
                new DynamicColumn { ColumnName = "A260", IsChecked = true, Order = 1 },
                new DynamicColumn { ColumnName = "A280", IsChecked = true, Order = 2 },
                new DynamicColumn { ColumnName = "A230", IsChecked = false, Order = 3 }
            };
        }

        public static List<DynamicColumn> GetMicroArrayDynamicColumns(string applicationType) => GetNucleicAcidDynamicColumns(applicationType);

        public static List<MicroArrayType> GetPredefinedMicroArrayTypes()
        {
            return new List<MicroArrayType>
            {
                new MicroArrayType { Name = "dsDNA", Type = MicroArrayTypeEnum.Dna },
                new MicroArrayType { Name = "ssDNA", Type = MicroArrayTypeEnum.Ssdna },
                new MicroArrayType { Name = "RNA", Type = MicroArrayTypeEnum.Rna },
                new MicroArrayType { Name = "Oligo DNA", Type = MicroArrayTypeEnum.OligoDna },
                new MicroArrayType { Name = "Oligo RNA", Type = MicroArrayTypeEnum.OligoRna }
            };
        }
    }
}
