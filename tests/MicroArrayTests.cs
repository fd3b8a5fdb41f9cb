/*
 * Tests drive the microarray measurement screen through the test host. The constructor seeds the
 * host's data engine with three dyes and one custom array, so the setup dialog lists them beside
 * the predefined types. Most tests open the screen, let a ShowDialogs handler answer the setup
 * dialog when SetupCommand runs, and press measurements. They then check the resulting row and the
 * workflow arguments that the processor records. Two steps call private processor methods through
 * reflection to feed a dialog result straight in.
 */
using System.Linq;
using System.Reflection;
using DataVectorInterfaces;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Common.Constants;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;

namespace Pegasus.Tests
{
    public class MicroArrayTests : HostTest
    {
        public MicroArrayTests()
        {
            // The dyes are added out of Id order on purpose: the check of the dye list expects
            // Cy3, Cy5, Alexa 488, which follows Sequence rather than Id or insertion order.
            Host.DataEngine.Dyes.AddRange(new[]
            {
                new Dye { Id = 1, Name = "Cy5", Coefficient = 250000, WaveLength = 650, Correction280 = 0.05, IsDefault = true, Sequence = 2 },
                new Dye { Id = 3, Name = "Alexa 488", Coefficient = 71000, WaveLength = 495, Correction260 = 0.3 },
                new Dye { Id = 2, Name = "Cy3", Coefficient = 150000, WaveLength = 550, Correction260 = 0.08, Correction280 = 0.04, IsDefault = true, Sequence = 1 }
            });
            // The factor theory expects 33 for this array, so its ExtCoeff of 45 does not become
            // the factor.
            Host.DataEngine.MicroArraies.Add(new Common.Contracts.DataEngine.MicroArrayData { MicroArrayId = 7, Name = "Custom array", ExtCoeff = 45 });
        }

        [Fact]
        public void TheSetupDialogOffersTypesAndDyesAndItsResultSetsUpTheScreen()
        {
            var viewModel = Host.Open("Microarray");
            Assert.Equal(("Microarray", true), (viewModel.HeaderViewModel.ExperimentName, viewModel.HeaderViewModel.IsSetupVisible));
            // The handler must be registered before SetupCommand runs. It first checks the
            // dialog's defaults and only then lets Answer change them.
            ShowDialogs<MicroArraySetupViewModel>(setup =>
            {
                Assert.Equal(new[] { "dsDNA", "ssDNA", "RNA", "Oligo DNA", "Oligo RNA", "Custom array" }, setup.MicroArrayTypes.Select(t => t.Name));
                Assert.Equal(new[] { "Cy3", "Cy5", "Alexa 488" }, setup.Dyes.Select(d => d.Name));
                // These are the defaults before any answer: ssDNA with factor 33, dye unit
                // pmol/µL, and correction on at 340.
                Assert.Equal(("ssDNA", 33.0, "pmol/µL", true, "340"), (setup.SelectedMicroArrayType.Name, setup.Factor, setup.DyeUnit1, setup.IsAnalysisCorrectionChecked, setup.AnalysisCorrectionWavelength));
                Answer(setup);
            });

            viewModel.HeaderViewModel.SetupCommand.Execute();

            var microArray = (MicroArrayMeasureViewModel)viewModel;
            // Dye 1 comes out as Cy3 although Answer never sets it, so the dialog's first dye
            // carries through. The factor 50 is the dsDNA value.
            Assert.Equal(("dsDNA", 50f, "Cy3", "Cy5", "mM"), (microArray.SelectedMicroArrayType.Name, microArray.Factor, microArray.SelectedDye1.Name, microArray.SelectedDye2.Name, microArray.DyeUnit2));
            Assert.Equal((true, 750f), (microArray.IsAnalysisCorrectionChecked, microArray.AnalysisCorrectionWavelength));

            // A dialog closed without an answer leaves the setup as it was.
            typeof(MicroarrayMeasureProcessor).GetMethod("SetConfigureValue", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(viewModel.AppProcessor, new object[] { new DialogResult(ButtonResult.None, new DialogParameters()) });
            // The result with ButtonResult.None must not touch any of the values Answer set,
            // including the 750 wavelength.
            Assert.Equal(("dsDNA", true, 750f), (microArray.SelectedMicroArrayType.Name, microArray.IsAnalysisCorrectionChecked, microArray.AnalysisCorrectionWavelength));
        }

        [Fact]
        public void ReopeningTheSetupListsEachTypeOnceAndOpensWithATypeNoLongerListed()
        {
            var setup = new MicroArraySetupViewModel(Host.DataEngine);
            // The first open with empty parameters fills the type list. The second open then
            // passes a type and factor that are not in that list.
            setup.OnDialogOpened(new DialogParameters());

            setup.OnDialogOpened(new DialogParameters { { "MicroArrayType", new MicroArrayType { Name = "Removed array", Type = MicroArrayTypeEnum.Other } }, { "Factor", 20f } });

            // The list keeps its six entries in order: the type passed in is not added, and
            // reopening does not duplicate any entry.
            Assert.Equal(new[] { "dsDNA", "ssDNA", "RNA", "Oligo DNA", "Oligo RNA", "Custom array" }, setup.MicroArrayTypes.Select(t => t.Name));
        }

        /// <summary>
        /// Less A750 (0.1): A260 1.0, A280 0.5, Cy3 at 550 nm 0.3, Cy5 at 650 nm 0.25. Cy3: 0.3 / 150000
        /// M = 2 pmol/µL; Cy5: 0.25 / 250000 M = 0.001 mM. A260 less 0.08 x 0.3 = 0.976, x 50 = 48.8;
        /// A280 less 0.04 x 0.3 and 0.05 x 0.25 = 0.4755.
        /// </summary>
        [Fact]
        public void ASampleCarriesItsNucleicAcidAndDyeConcentrations()
        {
            var viewModel = Host.Open("Microarray");
            ShowDialogs<MicroArraySetupViewModel>(Answer);
            viewModel.HeaderViewModel.SetupCommand.Execute();
            // The first press, flagged true, takes an all-zero spectrum before the sample. The
            // sample measurement therefore lands at index 1 of MeasurementTOs.
            Press(viewModel, Spectrum(0, 0, 0), true);
            // Each wavelength pairs with the absorbance at the same index. 750 nm carries the 0.1
            // that the correction subtracts from every value.
            Press(viewModel, new DataVector(new double[] { 220, 260, 280, 340, 550, 650, 750, 900 }, new[] { 0.5, 1.1, 0.6, 0.1, 0.4, 0.35, 0.1, 0.1 }), false);

            var row = viewModel.SelectedSpectralData;
            // Rounding to 9 places absorbs floating-point error in values such as 0.3 / 150000.
            Assert.Equal((2.0, 0.001), (System.Math.Round(row.Dye1Concentration, 9), System.Math.Round(row.Dye2Concentration, 9)));
            Assert.Equal(48.8, row.AvgConc, 9);
            Assert.Equal(0.976 / 0.4755, row.AvgA260280, 9);
            var sent = viewModel.AppProcessor.MeasurementTOs[1].ReadWorkflowArgs();
            // Every argument is sent as a string. The float factor 50 is written as "50" and the
            // nucleic acid unit as NgPerUl.
            Assert.Equal(("dsDNA", "50", "NgPerUl", "True", "750"), (sent["SampleType"], sent["Factor"], sent["NucleicAcidUnit"], sent["IsAnalysisCorrectionChecked"], sent["AnalysisCorrectionWavelength"]));
        }

        /// <summary>
        /// dsDNA with Cy3 (the first dye) and Cy5 in mM, corrected at 750 nm.
        /// </summary>
        private static void Answer(MicroArraySetupViewModel setup)
        {
                // Index 0 is dsDNA and Dyes[1] is Cy5. Closing with "true" is the OK answer that
                // the screen applies.
                setup.SelectedMicroArrayType = setup.MicroArrayTypes[0];
                setup.SelectedDye2 = setup.Dyes[1];
                setup.DyeUnit2 = "mM";
                setup.AnalysisCorrectionWavelength = "750";
                setup.CloseDialogCommand.Execute("true");
        }

        /// <summary>
        /// The oligo factors are exact to two decimals. For example, ACGT gives 1173.84 × 1000 /
        /// 40300 = 29.1275, which is expected as 29.13, and ACGU gives 34.982, expected as 34.98.
        /// </summary>
        [Theory]
        [InlineData("dsDNA", null, 50)]
        [InlineData("RNA", null, 40)]
        [InlineData("ssDNA", null, 33)]
        [InlineData("Custom array", null, 33)]
        [InlineData("Oligo DNA", "ACGT", 29.13)]
        [InlineData("Oligo RNA", "ACGU", 34.98)]
        public void TheFactorFollowsTheSampleType(string type, string sequence, double factor)
        {
            var setup = new MicroArraySetupViewModel(Host.DataEngine);
            setup.OnDialogOpened(new DialogParameters());

            setup.SelectedMicroArrayType = setup.MicroArrayTypes.Single(t => t.Name == type);
            if (sequence != null)
            {
                setup.Sequence = sequence;
            }

            // The result is captured through RequestClose because the dialog returns its
            // parameters only in that event.
            IDialogResult result = null;
            ((IDialogAware)setup).RequestClose += r => result = r;
            setup.CloseDialogCommand.Execute("true");

            Assert.Equal(factor, result.Parameters.GetValue<double>("Factor"));
            // Only the oligo types, the rows with a sequence, put a Sequence entry in the result.
            Assert.Equal(sequence != null, result.Parameters.ContainsKey("Sequence"));
        }

        [Fact]
        public void MeasureWaitsForAValidAnalysisCorrectionWhileItIsOn()
        {
            var viewModel = (MicroArrayMeasureViewModel)Host.Open("Microarray");
            viewModel.SelectedMicroArrayType = DomainHelper.GetPredefinedMicroArrayTypes()[0];
            Press(viewModel, Spectrum(0, 0, 0), true);

            // 851 blocks measuring while 850 allows it, so the upper limit is 850 inclusive.
            viewModel.AnalysisCorrectionWavelength = 851;
            Assert.False(viewModel.HeaderViewModel.MeasureCommand.CanExecute());
            viewModel.AnalysisCorrectionWavelength = 850;
            Assert.True(viewModel.HeaderViewModel.MeasureCommand.CanExecute());
            viewModel.AnalysisCorrectionWavelength = 219;
            viewModel.IsAnalysisCorrectionChecked = false;

            // With the correction unchecked, the out-of-range 219 falls back to 340 and no longer
            // blocks the command.
            Assert.Equal(340, viewModel.AnalysisCorrectionWavelength);
            Assert.True(viewModel.HeaderViewModel.MeasureCommand.CanExecute());
        }

        [Fact]
        public void LeavingKeepsAValidCorrectionAndResetsTheSetup()
        {
            var viewModel = (MicroArrayMeasureViewModel)Host.Open("Microarray");
            viewModel.SelectedMicroArrayType = DomainHelper.GetPredefinedMicroArrayTypes()[0];
            viewModel.AnalysisCorrectionWavelength = 600;

            // An empty NavigationContext is enough, because leaving uses nothing from it.
            viewModel.OnNavigatedFrom(new NavigationContext(null));

            // The valid 600 outlives the screen in ConfigurationData, while the screen's own type,
            // factor and wavelength return to null, 0 and 340.
            Assert.Equal(600, ConfigurationData.AnalysisWavelength);
            Assert.Equal((null, 0f, 340f), (viewModel.SelectedMicroArrayType, viewModel.Factor, viewModel.AnalysisCorrectionWavelength));
        }
    }
}
