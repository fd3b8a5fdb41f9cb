using Pegasus.Client.Modules.NucleicAcid;
using Xunit;

namespace Pegasus.Tests
{
    public class OligoCalcTests
    {
        /// <summary>
        /// By hand from the file's tables. DNA ACGT: weight 313.21 + 289.18 + 329.21 + 304.2 - 61.96;
        /// coefficient AC + CG + GT - C - G = 21200 + 18000 + 20000 - 7400 - 11500.
        /// RNA ACGU: weight 329.21 + 305.18 + 345.21 + 306.17 + 159; coefficient
        /// 21000 + 17800 + 21200 - 7200 - 11500. The factor is weight x 1000 / coefficient.
        /// </summary>
        [Theory]
        [InlineData("DNA", "acgt", 1173.84, 40300, "ACG T")]
        [InlineData("RNA", "ACGU", 1444.77, 41300, "ACG U")]
        public void CalculatesPropertiesOfASequence(string type, string sequence, double weight, long coefficient, string grouped)
        {
            OligoCalcCmd.NucleicAcidType = type;
            OligoCalcCmd.OligoSequence = sequence;

            OligoCalcCmd.CalculateOligoProperties();

            Assert.Equal(weight, OligoCalcCmd.MolecularWeight, 6);
            Assert.Equal(coefficient, OligoCalcCmd.ExtinctionCoefficient);
            Assert.Equal(weight * 1000 / coefficient, OligoCalcCmd.ConcentrationFactor, 9);
            Assert.Equal(50.0, OligoCalcCmd.PercentGC);
            Assert.Equal(4, OligoCalcCmd.TotalNumBases);
            Assert.Equal(grouped, OligoCalcCmd.OligoSequence);
        }
    }
}
