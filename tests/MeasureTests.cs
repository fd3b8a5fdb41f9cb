/*
 * Checks the live measure screen: which processor and header each application type opens with, how
 * Blank and Measure add rows worked out from a spectrum, when Measure may run, the wavelength list
 * and its limit, what is written back to the last sample's workflow arguments, the contaminant
 * species choice and what leaving the screen saves and clears. Each test sets static configuration
 * freely, since HostTest puts it back and tests do not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NServiceKit.Text;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Common.Constants;
using Prism.Regions;
using Xunit;

namespace Pegasus.Tests
{
    public class MeasureTests : HostTest
    {
        /// <summary>
        /// Custom Factor takes its factor from GlobalSettings.CustomFactor, set to 62.5 below; the
        /// oligo and custom screens show a setup.
        /// </summary>
        [Theory]
        [InlineData("dsDNA", typeof(DsDnaMeasureProcessor), "dsDNA", 50f, false)]
        [InlineData("ssDNA", typeof(SsDnaMeasureProcessor), "ssDNA", 33f, false)]
        [InlineData("RNA", typeof(RnaMeasureProcessor), "RNA", 40f, false)]
        [InlineData("CustomNucleic", typeof(CustomNucleicMeasureProcessor), "Custom Factor", 62.5f, true)]
        [InlineData("oDNA", typeof(oDNAMeasureProcessor), "Oligo DNA", 50f, true)]
        [InlineData("oRNA", typeof(oRNAMeasureProcessor), "Oligo RNA", 50f, true)]
        public void OpeningAScreenPicksItsProcessorAndSetsItUp(string applicationType, Type processor, string name, float factor, bool hasSetup)
        {
            // Settings are set away from their defaults so the assertions show the screen reads
            // them: correction off and a 300 nm baseline.
            GlobalSettings.CustomFactor = 62.5f;
            ConfigurationData.BaselineCorrectionDna = ConfigurationData.BaselineCorrectionSsDna = false;
            ConfigurationData.BaselineCorrectionRna = ConfigurationData.BaselineCorrectionCustomFactor = false;
            ConfigurationData.BaselineWavelengthDna = ConfigurationData.BaselineWavelengthSsDna = 300;
            ConfigurationData.BaselineWavelengthRna = ConfigurationData.BaselineWavelengthCustomFactor = 300;

            var viewModel = Host.Open(applicationType);

            Assert.IsType(processor, viewModel.AppProcessor);
            Assert.Equal(name, viewModel.HeaderViewModel.ExperimentName);
            Assert.Equal(hasSetup, viewModel.HeaderViewModel.IsSetupVisible);
            Assert.Equal(factor, viewModel.Factor);
            Assert.False(viewModel.IsBaselineCorrectionChecked);
            Assert.Equal(300, viewModel.BaselineCorrectionWavelength);
            // The default columns, in this order, for every application type listed.
            Assert.Equal(new[] { "A260", "A280", "A230" }, viewModel.DynamicColumnSource.Select(c => c.ColumnName));
        }

        /// <summary>
        /// (A260 1.1 less A340 0.1) x 50, doubled for a 5 mm path: 100 ng/µL; A260/A280 and A260/A230
        /// are 1.0 / 0.5 after the same correction.
        /// </summary>
        [Fact]
        public void BlankThenMeasureAddsARowWorkedOutFromTheSpectrum()
        {
            // A 5 mm path doubles the concentration.
            ConfigurationData.PathlengthChoice = 5;

            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6), Spectrum(0.35, 0.6, 0.35));

            // The blank row comes first, the newest row is selected and the next name counts on
            // from the samples.
            Assert.Equal(new[] { "Blank", "Sample 1", "Sample 2" }, viewModel.SpectralDataList.Select(r => r.SampleName));
            Assert.Same(viewModel.SpectralDataList.Last(), viewModel.SelectedSpectralData);
            Assert.Equal("Sample 3", viewModel.HeaderViewModel.NextSampleName);
            var row = viewModel.SpectralDataList[1];
            Assert.Equal(100, row.AvgConc, 9);
            Assert.Equal(2, row.AvgA260280, 9);
            Assert.Equal(2, row.AvgA260230, 9);
            var sent = viewModel.AppProcessor.MeasurementTOs[1].ReadWorkflowArgs();
            // The measurement carries its settings as strings: factor 50, correction on at the
            // default 340 nm, the 5 mm path and the application name.
            Assert.Equal(("50", "True", "340", "5", "dsDNA"), (sent["Factor"], sent["BaselineCorrectionIsChecked"], sent["BaseLineCorrectionWavelength"], sent["CuvettePathLength"], sent["SearchableAppName"]));

            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.UgPerUl);

            // Switching to µg/µL updates the same row: 100 ng/µL becomes 0.1.
            Assert.Equal(0.1, row.AvgConc, 9);
        }

        [Fact]
        public void MeasureWaitsForABlankAndAValidBaselineWhileCorrectionIsOn()
        {
            var viewModel = Host.Open("RNA");
            var measure = viewModel.HeaderViewModel.MeasureCommand;
            // Measure cannot run before a blank.
            Assert.False(measure.CanExecute());
            Press(viewModel, Spectrum(0, 0, 0), true);
            Assert.True(measure.CanExecute());

            // With correction on, 400 nm disables Measure and 350 nm enables it again.
            viewModel.BaselineCorrectionWavelength = 400;
            Assert.False(measure.CanExecute());
            viewModel.BaselineCorrectionWavelength = 350;
            Assert.True(measure.CanExecute());
            viewModel.BaselineCorrectionWavelength = 219;
            // Turning correction off puts the baseline back to 340 nm from 219.
            viewModel.IsBaselineCorrectionChecked = false;

            Assert.Equal(340, viewModel.BaselineCorrectionWavelength);
            Assert.True(measure.CanExecute());
        }

        [Fact]
        public void EachSampleGetsItsAbsorbanceAtEachValidWavelength()
        {
            var viewModel = Host.Open("dsDNA");
            // Wavelengths.Last is always the empty entry, so each pass fills it and adds a new
            // one; deleting the last entry afterwards leaves 260, 400 and 245.
            foreach (var wavelength in new[] { 260, 400, 245 })
            {
                viewModel.Wavelengths.Last().TbValue = wavelength;
                viewModel.AddNewWavelengthCommand.Execute();
            }

            viewModel.DeleteWavelengthCommand.Execute(viewModel.Wavelengths.Last());
            Press(viewModel, Spectrum(0, 0, 0), true);
            // Wavelengths cannot be added once the blank is measured.
            Assert.False(viewModel.AddNewWavelengthCommand.CanExecute());
            Press(viewModel, Spectrum(0.6, 1.1, 0.6), false);

            // 260 reads 1.1; 400 gives no value; 245 lies halfway between 230 (0.6) and 260 (1.1),
            // giving 0.85.
            Assert.Equal(new double?[] { 1.1, null, 0.85 }, viewModel.SelectedSpectralData.NucleicAcidAbsorbances);
            // The invalid 400 is left out of the values and marks the list invalid.
            Assert.Equal(new double[] { 260, 245 }, viewModel.WavelengthValues);
            Assert.False(viewModel.IsWavelengthValid);
        }

        [Fact]
        public void NoMoreThanFortyWavelengths()
        {
            var viewModel = Host.Open("dsDNA");
            while (viewModel.AddNewWavelengthCommand.CanExecute())
            {
                viewModel.AddNewWavelengthCommand.Execute();
            }

            // Adding stops at 40 entries.
            Assert.Equal(40, viewModel.Wavelengths.Count);
        }

        [Fact]
        public void UnitColumnsAndWavelengthsAreWrittenToTheLastSampleAndReadBack()
        {
            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6), Spectrum(0.6, 1.1, 0.6));
            // Changes are made after the last sample, which receives them.
            viewModel.Wavelengths[0].TbValue = 280;
            viewModel.ToggleCheckColumnCommand.Execute(viewModel.DynamicColumnSource.Single(c => c.ColumnName == "A230"));
            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.UgPerMl);

            var last = viewModel.AppProcessor.MeasurementTOs.Last();
            var args = last.ReadWorkflowArgs();
            Assert.Equal("UgPerMl", args["NucleicAcidUnit"]);
            // The wavelengths are stored as an array serialized by TypeSerializer.
            Assert.Equal(new[] { 280 }, TypeSerializer.DeserializeFromString<int[]>(args["nucleicacidlist"]));
            // The stored columns keep all three names after A230 is toggled.
            Assert.Equal(new[] { "A260", "A280", "A230" }, last.ToNucleicAcidSpectralData().DynamicColumns);
            Assert.Equal(NucleicAcidUnitsEnum.UgPerMl, last.ToNucleicAcidSpectralData().ConcUnit);
            // The data engine's stored blob holds the same unit as the transfer object.
            Assert.Equal(args["NucleicAcidUnit"], TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)Host.DataEngine.Blobs[last.Id]["WorkflowArgs"])["NucleicAcidUnit"]);

            // With no column source, unit changes are still written to the last sample.
            viewModel.DynamicColumnSource = null;
            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.UgPerUl);
            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.NgPerUl);
            Assert.Equal("NgPerUl", last.ReadWorkflowArgs()["NucleicAcidUnit"]);
        }

        [Theory]
        [InlineData("dsDNA", "RNA Contaminant Detection", true)]
        [InlineData("RNA", "DNA Contaminant Detection", true)]
        [InlineData("ssDNA", "", false)]
        public void ContaminantDetectionIsOfferedOnDsDnaAndRna(string applicationType, string title, bool offered)
        {
            var viewModel = Measure(applicationType, Spectrum(0.6, 1.1, 0.6));
            // dsDNA offers RNA detection and RNA offers DNA detection; ssDNA offers none, with an
            // empty title.
            Assert.Equal((title, offered), (viewModel.SpeciesSelectionTitle, viewModel.IsSpeciesSelectionVisible));

            viewModel.SetMammalCommand.Execute("Mammal");
            Assert.Equal("Mammal", viewModel.Species);
            Assert.True(viewModel.IsSpeciesGridSelectionVisible);
            // Choosing a species does not change the selected row, which stays None.
            Assert.Equal("None", viewModel.SelectedSpectralData.Species);

            // Choosing the same species again clears it and hides the grid.
            viewModel.SetMammalCommand.Execute("Mammal");
            Assert.Equal(string.Empty, viewModel.Species);
            Assert.False(viewModel.IsSpeciesGridSelectionVisible);
        }

        [Fact]
        public void LeavingKeepsAValidBaselineForTheNextStartAndClearsTheScreen()
        {
            var viewModel = Measure("ssDNA", Spectrum(0.6, 1.1, 0.6));
            viewModel.Wavelengths[0].TbValue = 260;
            viewModel.BaselineCorrectionWavelength = 320;
            // Ending the experiment passes the entered wavelengths as a list of integers.
            var end = ((SsDnaMeasureProcessor)viewModel.AppProcessor).CreateParametersForEndExperiment();
            Assert.Equal(new List<int> { 260 }, end.GetValue<List<int>>("WavelengthList"));

            // Leaving saves the valid 320 nm baseline, so Load brings it back over the 340 set
            // just before.
            viewModel.OnNavigatedFrom(new NavigationContext(null));
            ConfigurationData.BaselineWavelengthSsDna = 340;
            ConfigurationData.Load();

            Assert.Equal(320, ConfigurationData.BaselineWavelengthSsDna);
            // Leaving also clears the name, columns, rows and wavelength.
            Assert.Equal(string.Empty, viewModel.HeaderViewModel.ExperimentName);
            Assert.Empty(viewModel.DynamicColumnSource);
            Assert.Empty(viewModel.SpectralDataList);
            Assert.Null(viewModel.Wavelengths[0].Hz);
        }

        [Fact]
        public void AnInvalidBaselineIsNotSaved()
        {
            var viewModel = Host.Open("RNA");
            // 400 nm is not a valid baseline.
            viewModel.BaselineCorrectionWavelength = 400;

            viewModel.OnNavigatedFrom(new NavigationContext(null));

            // The invalid baseline is not kept, and no configuration file is written.
            Assert.Equal(340, ConfigurationData.BaselineWavelengthRna);
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Folder, "configuration.txt")));
        }
    }
}
