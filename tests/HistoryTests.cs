/*
 * Checks that reviewing a run from history rebuilds the screen: Host.Review swaps the measure
 * processor for a history processor and restores the rows, unit, wavelengths and checked columns
 * from the last sample's stored workflow arguments. It also checks the cases with only a blank or
 * no measurements, and that printing writes one tab-separated report per run with samples in the
 * folders' reports directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Regions;
using Xunit;

namespace Pegasus.Tests
{
    public class HistoryTests : HostTest
    {
        [Fact]
        public void AReviewRebuildsTheRowsAndRestoresColumnsWavelengthsAndUnit()
        {
            // Sample 2 is measured last, so its stored measurement carries the settings changed
            // below.
            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6), Spectrum(0.35, 0.6, 0.35));
            var live = viewModel.SpectralDataList.Select(r => (r.SampleName, r.AvgConc, r.AvgA260280)).ToList();
            viewModel.Wavelengths[0].TbValue = 280;
            // Toggling A260 leaves A280 as the only checked column after review.
            viewModel.ToggleCheckColumnCommand.Execute(viewModel.DynamicColumnSource.Single(c => c.ColumnName == "A260"));
            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.UgPerUl);

            Host.Review(viewModel);

            var history = Assert.IsType<NucleicAcidHistoryProcessor>(viewModel.AppProcessor);
            Assert.True(viewModel.IsFromHistory);
            Assert.False(viewModel.IsSpeciesSelectionVisible);
            // The review shows µg/µL, so each live concentration in ng/µL reads a thousandth as
            // large: 50 becomes 0.05.
            Assert.Equal(live.Select(r => (r.SampleName, r.AvgConc / 1000, r.AvgA260280)), viewModel.SpectralDataList.Select(r => (r.SampleName, r.AvgConc, r.AvgA260280)));
            Assert.Equal("Sample 2", history.LastSampleSpectralData.SampleName);
            Assert.Equal(NucleicAcidUnitsEnum.UgPerUl, viewModel.SelectedUnit.UnitId);
            Assert.Equal(new double[] { 280 }, viewModel.WavelengthValues);
            // The selected row is Sample 2, whose spectrum gives 0.35 at the restored 280 nm.
            Assert.Equal(new double?[] { 0.35 }, viewModel.SelectedSpectralData.NucleicAcidAbsorbances);
            Assert.Equal(new[] { "A280" }, viewModel.DynamicColumnSource.Where(c => c.IsChecked).Select(c => c.ColumnName));

            // Leaving the screen clears the wavelength entry.
            viewModel.OnNavigatedFrom(new NavigationContext(null));
            Assert.Null(viewModel.Wavelengths.Single().Hz);
        }

        [Fact]
        public void AMicroArrayReviewUsesTheMicroArrayRows()
        {
            var viewModel = (MicroArrayMeasureViewModel)Host.Open("Microarray");
            viewModel.SelectedMicroArrayType = DomainHelper.GetPredefinedMicroArrayTypes()[0];
            // One dye for both channels, read at 280 nm with a coefficient of 150000.
            viewModel.SelectedDye1 = viewModel.SelectedDye2 = new Dye { Name = "Cy3", Coefficient = 150000, WaveLength = 280 };
            Press(viewModel, Spectrum(0, 0, 0), true);
            Press(viewModel, Spectrum(0.6, 1.1, 0.6), false);
            var live = viewModel.SelectedSpectralData.AvgConc;
            viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(NucleicAcidUnitsEnum.UgPerUl);

            Host.Review(viewModel);
            viewModel.HeaderViewModel.PrintCommand.Execute();

            Assert.IsType<MicroArrayHistoryProcessor>(viewModel.AppProcessor);
            // The sample reads 0.6 at 280 nm, less 0.1 at the 340 nm baseline, so 0.5 / 150000 ×
            // 1e6 ≈ 3.333.
            Assert.Equal(0.5 / 150000 * 1e6, viewModel.SelectedSpectralData.Dye1Concentration, 9);
            Assert.Equal((NucleicAcidUnitsEnum.UgPerUl, live / 1000), (viewModel.SelectedUnit.UnitId, viewModel.SelectedSpectralData.AvgConc));
            // Exactly one report is written; its third line is the sample, whose second column is
            // the concentration with three decimals and the restored unit.
            Assert.Equal($"{live / 1000:F3} µg/µL", File.ReadAllLines(Directory.GetFiles(Path.Combine(Folder, "reports")).Single())[2].Split('\t')[1]);
        }

        [Fact]
        public void AHistoryWithoutASampleRestoresNothing()
        {
            // Measuring with no sample leaves only the blank to restore.
            var viewModel = Measure("RNA");
            var blank = viewModel.AppProcessor.MeasurementTOs.ToList();
            viewModel.OnNavigatedFrom(new NavigationContext(null));

            // Opening from history by hand, with the blank's measurements as the run.
            viewModel.OnNavigatedTo(new NavigationContext(new NavigationParameters { { "ApplicationTypeName", "RNA" }, { "MeasurementTOs", blank } }));

            Assert.Equal(new[] { "Blank" }, viewModel.SpectralDataList.Select(r => r.SampleName));
            // With no sample to read settings from, the unit stays at the default ng/µL and the
            // wavelength stays empty.
            Assert.Equal(NucleicAcidUnitsEnum.NgPerUl, viewModel.SelectedUnit.UnitId);
            Assert.Null(viewModel.Wavelengths.Single().Hz);
        }

        [Fact]
        public void AMicroArrayHistoryWithoutMeasurementsOpensEmpty()
        {
            var viewModel = Host.Open("Microarray");

            // Reviewing a run with no measurements still swaps in the micro-array history
            // processor, with no rows.
            Host.Review(viewModel);

            Assert.IsType<MicroArrayHistoryProcessor>(viewModel.AppProcessor);
            Assert.Empty(viewModel.SpectralDataList);
        }

        [Fact]
        public void PrintingReportsTheSamplesOfALiveAndOfAReviewedRun()
        {
            var viewModel = Measure("RNA");
            viewModel.HeaderViewModel.PrintCommand.Execute();
            // With only the blank measured, printing writes nothing, not even the reports folder.
            Assert.False(Directory.Exists(Path.Combine(Folder, "reports")));

            viewModel.Wavelengths[0].TbValue = 260;
            Press(viewModel, Spectrum(0.6, 1.1, 0.6), false);
            viewModel.HeaderViewModel.PrintCommand.Execute();
            Host.Review(viewModel);
            viewModel.HeaderViewModel.PrintCommand.Execute();

            var reports = Directory.GetFiles(Path.Combine(Folder, "reports")).Select(File.ReadAllLines).ToList();
            // One report for the live run and one for the review.
            Assert.Equal(2, reports.Count);
            foreach (var report in reports)
            {
                Assert.Equal(new[] { "Sample", "Concentration", "A260/A280", "A260/A230", "Dyes", "A260" }, report[1].Split('\t'));
                // RNA: (1.1 − 0.1) × 40 = 40 ng/µL; both ratios are 1.0 / 0.5 = 2.00 after the 340
                // nm correction; the A260 column shows the uncorrected 1.100. The blank is not
                // reported, so the file has three lines.
                Assert.Equal(new[] { "Sample 1", "40.000 ng/µL", "2.00", "2.00", "", "1.100" }, report[2].Split('\t'));
                Assert.Equal(3, report.Length);
            }
        }
    }
}
