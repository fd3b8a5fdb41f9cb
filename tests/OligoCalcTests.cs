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
        /// The salt-adjusted melting point of 4 bases: 2 x 2 (A and T or U) + 4 x 2 (G and C) = 12; of
        /// 20 bases at 0.05 M: DNA (ACGT)5 100.5 + 41 x 10 / 20 - 820 / 20 + 16.6 log 0.05 = 58.4,
        /// poly-U 100.5 - 820 / 20 + 16.6 log 0.05 = 37.9.
        /// </summary>
        [Theory]
        [InlineData("DNA", "acgt", 1173.84, 40300, "ACG T", "ACGTACGTACGTACGTACGT", 58.4)]
        [InlineData("RNA", "ACGU", 1444.77, 41300, "ACG U", "UUUUUUUUUUUUUUUUUUUU", 37.9)]
        public void CalculatesPropertiesOfASequence(string type, string sequence, double weight, long coefficient, string grouped, string twentyBases, double meltingPoint)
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
            Assert.Equal(12.0, OligoCalcCmd.SaltAdjustedMeltingPoint, 9);

            OligoCalcCmd.OligoSequence = twentyBases;
            OligoCalcCmd.CalculateOligoProperties();
            Assert.Equal(meltingPoint, OligoCalcCmd.SaltAdjustedMeltingPoint, 1);
        }

        /// <summary>
        /// ACGT is its own complement, so the duplex has twice the strand's 40300.
        /// </summary>
        [Fact]
        public void ADuplexAddsTheCoefficientOfItsComplementStrand()
        {
            OligoCalcCmd.NucleicAcidType = "DNA";
            OligoCalcCmd.OligoSequence = "ACGT";
            OligoCalcCmd.DoubleStranded = true;
            try
            {
                OligoCalcCmd.CalculateOligoProperties();
            }
            finally
            {
                OligoCalcCmd.DoubleStranded = false;
            }

            Assert.Equal(80600, OligoCalcCmd.ExtinctionCoefficient);
        }
    }
}
