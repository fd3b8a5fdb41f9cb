/*
 * Tests cover the oligo calculator and custom-factor setup dialogs. ShowDialogs handlers answer
 * each dialog when SetupCommand opens it. Results are checked on the screen's OligoSetup, on the
 * workflow arguments of the second measurement and in GlobalSettings. Other tests open a
 * calculator directly or invoke the processor's private callback through reflection.
 */
using System;
using System.Reflection;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.NucleicAcid;
using Prism.Services.Dialogs;
using Xunit;

namespace Pegasus.Tests
{
    public class SetupDialogTests : HostTest
    {
        /// <summary>
        /// ACGT as DNA: factor 1173.84 x 1000 / 40300 (see OligoCalcTests).
        /// </summary>
        [Fact]
        public void TheOligoCalculatorSetsTheFactorAndSequenceOfTheNextSample()
        {
            var viewModel = Host.Open("oDNA");
            ShowDialogs<OligoDnaCalculatorViewModel>(calculator =>
            {
                // The calculator opens with an empty sequence and baseline correction on at 340.
                Assert.Equal((string.Empty, true, 340f), (calculator.Sequence, calculator.IsBaselineCorrectionChecked, calculator.BaselineCorrectionWavelength));
                foreach (var letter in new[] { "A", "C", "G", "T" })
                {
                    calculator.AddToSequenceCommand.Execute(letter);
                }

                // Rounding to 6 places absorbs floating-point error in the summed base weights.
                Assert.Equal((1173.84, 40300L, 50.0, 4), (Math.Round(calculator.MolWeight, 6), calculator.MolarExtCoeff, calculator.PerGC, calculator.BaseCount));
                calculator.CloseDialogCommand.Execute("true");
            });

            viewModel.HeaderViewModel.SetupCommand.Execute();
            Press(viewModel, Spectrum(0, 0, 0), true);
            Press(viewModel, Spectrum(0.6, 1.1, 0.6), false);

            // The expected factor is narrowed through float because the screen keeps the factor as
            // a float. The parsed argument therefore equals the widened float, not the exact
            // double.
            var factor = (double)(float)(1173.84 * 1000 / 40300);
            Assert.Equal(("ACGT", 4), (viewModel.OligoSetup.Sequence, viewModel.OligoSetup.BaseCount));
            var sent = viewModel.AppProcessor.MeasurementTOs[1].ReadWorkflowArgs();
            Assert.Equal(("ACGT", factor), (sent["OligoSequence"], double.Parse(sent["Factor"])));
            Assert.Equal(factor, viewModel.SelectedSpectralData.AvgConc, 4);
        }

        [Fact]
        public void TheCustomFactorIsKeptOnOkAndUsedForTheNextSample()
        {
            var viewModel = Host.Open("CustomNucleic");
            // The handler reads button through its closure. Setting it to "false" before the
            // second SetupCommand makes that dialog close without OK, even though it sets 75
            // again.
            var button = "true";
            ShowDialogs<CustomFactorSetupViewModel>(dialog =>
            {
                dialog.Factor = 75;
                dialog.CloseDialogCommand.Execute(button);
            });
            viewModel.HeaderViewModel.SetupCommand.Execute();
            button = "false";
            viewModel.HeaderViewModel.SetupCommand.Execute();
            Press(viewModel, Spectrum(0, 0, 0), true);
            Press(viewModel, Spectrum(0.6, 1.1, 0.6), false);

            Assert.Equal("75", viewModel.AppProcessor.MeasurementTOs[1].ReadWorkflowArgs()["Factor"]);
            // The in-memory value is overwritten first, so 75 after Load can only come from what
            // the OK answer saved.
            GlobalSettings.CustomFactor = 50;
            GlobalSettings.Load();
            Assert.Equal(75, GlobalSettings.CustomFactor);
        }

        [Theory]
        [InlineData(typeof(OligoRnaCalculatorViewModel), "ACGUTAC", 4)]
        [InlineData(typeof(OligoDnaCalculatorViewModel), "ACGUTAC", 3)]
        [InlineData(typeof(OligoDnaCalculatorViewModel), "AC GX", 3)]
        public void TheCalculatorStopsAtTheFirstLetterThatIsNoBaseOfItsType(Type calculatorType, string sequence, int bases)
        {
            // Activator needs a parameterless constructor on each calculator type.
            var calculator = (OligoBaseCalculatorViewModel)Activator.CreateInstance(calculatorType);

            calculator.OnDialogOpened(new DialogParameters { { "Sequence", sequence } });

            // RNA reads A, C, G, U and stops at T, giving 4. DNA stops at U, giving 3. In "AC GX"
            // the space is passed over and X ends the count at 3.
            Assert.Equal(bases, calculator.BaseCount);
        }

        [Fact]
        public void AResultOfAnotherTypeThanAskedForLeavesTheOldValue()
        {
            var viewModel = Host.Open("oRNA");
            viewModel.OligoSetup.Factor = 33;
            var callBack = typeof(OligoBaseMeasureProcessor).GetMethod("CallBack", BindingFlags.NonPublic | BindingFlags.Instance);

            // Factor is passed as a float rather than a double, so it leaves 33 in place. The int
            // BaseCount 7 is still taken.
            callBack.Invoke(viewModel.AppProcessor, new object[] { new DialogResult(ButtonResult.OK, new DialogParameters { { "Factor", 40f }, { "BaseCount", 7 } }) });

            Assert.Equal((33.0, 7), (viewModel.OligoSetup.Factor, viewModel.OligoSetup.BaseCount));
        }
    }
}
