/*
 * Checks how the nucleic-acid measure screen takes contaminant alerts from the analysis engine and
 * opens the contaminant and help screens. Each test first measures a run through HostTest.Measure,
 * whose first measurement is the blank. Publish then copies a stored measurement, writes its
 * alerts into the blob as JSON and sends both as an IAnalysisAlertEvent on Host.Events.
 * AnalysisScreen is registered as the view model of the contaminant view, so navigating there
 * stores the parameters in the static Last and calls back the Callback it was given. ShowDialogs
 * hands each dialog's view model to the test instead of showing a window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// HostTest gives each test its own host and temporary folder and puts the static settings back
    /// afterwards.
    /// </summary>
    public class ContaminantTests : HostTest
    {
        [Fact]
        public void AnAlertGivesTheSampleItsContaminantsAndDeconvolution()
        {
            // SpectralDataList starts with the Blank row, so index 1 is Sample 1; both samples
            // share one spectrum, so only the alert tells them apart.
            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6), Spectrum(0.6, 1.1, 0.6));
            var sample = viewModel.SpectralDataList[1];

            // Index 1 of MeasurementTOs is Sample 1's measurement, since Measure stores the blank
            // first. Only the RNA alert has a pure concentration above zero, so it alone carries
            // deconvolution data.
            Publish(viewModel, 1, Alert("Protein", @"C:\Help\Protein.htm"), Alert("RNA", @"C:\Help\Rna.htm", 42));

            // Alert names are joined with ", " in the order published, and the deconvolution comes
            // from the one alert that has it: 42 ng and confidence 0.9, with one impurity over a
            // 3-point spectrum.
            Assert.Equal("Protein, RNA", sample.Contaminants);
            Assert.Equal((42.0, 0.9), (sample.DeconvolutionData.PureAvrConc, sample.DeconvolutionData.PurityConfidenceLevel));
            Assert.Equal(("RNA", 0.2, 3), (sample.DeconvolutionData.Impurities[0].ImpurityComponentName, sample.DeconvolutionData.Impurities[0].ImpurityConcentration, sample.DeconvolutionData.Impurities[0].ImpuritySpectrum.X.Length));
            viewModel.SetMammalCommand.Execute("Mammal");
            // Only Sample 1, the row with the alert, takes the species; Sample 2 stays None.
            Assert.Equal(new[] { "Mammal", "None" }, viewModel.SpectralDataList.Skip(1).Select(r => r.Species));

            // Review rebuilds the rows from the stored measurements, so contaminants and the pure
            // concentration are still there only because Publish wrote the alerts into the
            // measurement's blob.
            Host.Review(viewModel);
            var reviewed = viewModel.SpectralDataList.Single(r => r.SampleName == "Sample 1");
            Assert.Equal(("Protein, RNA", 42.0), (reviewed.Contaminants, reviewed.DeconvolutionData.PureAvrConc));
        }

        [Fact]
        public void AnEmptyAlertChangesNothingAndASecondOneReplacesTheFirst()
        {
            var viewModel = Measure("RNA", Spectrum(0.6, 1.1, 0.6));
            // A copy is taken so the list can be compared by value after the empty alert.
            var measured = viewModel.AppProcessor.MeasurementTOs.ToList();

            // No alerts: the stored measurements compare equal to the copy and the row gets no
            // contaminants.
            Publish(viewModel, 1);
            Assert.Equal(measured, viewModel.AppProcessor.MeasurementTOs);
            Assert.Null(viewModel.SelectedSpectralData.Contaminants);

            Publish(viewModel, 1, Alert("Phenol", null));
            Publish(viewModel, 1, Alert("Protein", null));
            // Two alerts for one measurement leave the count at 2 (blank and Sample 1), so the
            // second replaces the stored measurement instead of adding one.
            Assert.Equal(2, viewModel.AppProcessor.MeasurementTOs.Count);
            Assert.Equal("Protein", viewModel.SelectedSpectralData.Contaminants);
            // Splitting the stored JSON on quotes, piece 3 is the first alert's first property
            // value when Name is written first: [{"Name":"Protein" splits into [{, Name, :,
            // Protein.
            Assert.Equal("Protein", viewModel.AppProcessor.MeasurementTOs.Last().Blob.DeserializeDictionaryFromBytes()["AlertMetaDataList"].ToString().Split('"')[3]);
        }

        [Fact]
        public void TheContaminantScreenOpensOverTheSampleAndGivesTheScreenBack()
        {
            // The view type is object, which is not INavigationAware, so the region calls
            // AnalysisScreen as the view model.
            Host.Container.RegisterForNavigation<object, AnalysisScreen>("NucleicAcidAcclaroContaminantAnalysisView");
            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6));
            var region = Host.Container.Resolve(typeof(IRegionManager)) as IRegionManager;

            // Navigating to the contaminant view runs AnalysisScreen.OnNavigatedTo, which calls
            // the Callback parameter with false.
            viewModel.ShowContaminationCommand.Execute();

            var screen = AnalysisScreen.Last;
            // The screen is opened with the sample name and the very row object that is selected.
            Assert.Equal(("Sample 1", viewModel.SelectedSpectralData), (screen.Parameters["SampleName"], screen.Parameters["SpectralData"]));
            Assert.Single(region.Regions["ContaminationRegion"].Views);
            // After the screen has answered false, neither the contaminant command nor Measure can
            // run.
            Assert.False(viewModel.ShowContaminationCommand.CanExecute());
            Assert.False(viewModel.HeaderViewModel.MeasureCommand.CanExecute());

            // GoBack answers true and clears the region, which brings both commands back.
            screen.GoBack(region);
            Assert.True(viewModel.ShowContaminationCommand.CanExecute());
            Assert.True(viewModel.HeaderViewModel.MeasureCommand.CanExecute());
        }

        [Fact]
        public void HelpOpensTheOnePageOfTheAlertsOrLetsTheUserChoose()
        {
            var viewModel = Measure("dsDNA", Spectrum(0.6, 1.1, 0.6));
            var opened = new List<object>();
            // Each dialog's view model is appended in the order the dialogs are shown.
            ShowDialogs<object>(opened.Add);

            // Two alerts with the same help page count as one page.
            Publish(viewModel, 1, Alert("Protein", @"C:\Help\Protein.htm"), Alert("Protein", @"C:\Help\Protein.htm"));
            viewModel.ShowHelpDialogCommand.Execute();
            Publish(viewModel, 1, Alert("Protein", @"C:\Help\Protein.htm"), Alert("Phenol", @"C:\Help\Phenol.htm"));
            viewModel.ShowHelpDialogCommand.Execute();

            Assert.Equal("file://127.0.0.1/C$/Help/Protein.htm", Assert.IsType<WibHelpWebViewModel>(opened[0]).HelpUrl);
            // Two different pages open a selection dialog listing the alert names in the order
            // published.
            Assert.Equal(new[] { "Protein", "Phenol" }, Assert.IsType<WibHelpSelectionViewModel>(opened[1]).WibHelpLevels.Select(l => l.Name));
        }

        /// <summary>
        /// A pure concentration above zero gives a deconvolution with one impurity named after the
        /// alert, 0.2 in concentration, over three points; zero or less gives no deconvolution.
        /// </summary>
        private static AlertMetaData Alert(string name, string help, double pureConcentration = 0)
        {
            var spectrum = new DataVectorInterfaces.DataVector(new double[] { 230, 260, 280 }, new[] { 0.1, 0.2, 0.1 });
            return new AlertMetaData
            {
                Name = name,
                Help = help,
                Deconvolution = pureConcentration > 0
                    ? new DeconvolutionData { PureAvrConc = pureConcentration, PurityConfidenceLevel = 0.9, Impurities = new List<Impurity> { new Impurity { ImpurityComponentName = name, ImpurityConcentration = 0.2, ImpuritySpectrum = spectrum } } }
                    : null
            };
        }

        /// <summary>
        /// Publishes the analysis engine's alerts for a measurement, with the measurement as the
        /// engine stores it: its alerts added to its blob.
        /// </summary>
        private void Publish(NucleicAcidMeasureViewModel viewModel, int index, params AlertMetaData[] alerts)
        {
            // Index 0 is the blank's measurement, as for the rows.
            var measured = viewModel.AppProcessor.MeasurementTOs[index];
            var blob = measured.Blob.DeserializeDictionaryFromBytes();
            // The alerts are stored in the blob as a JSON array under AlertMetaDataList, replacing
            // any earlier list.
            blob["AlertMetaDataList"] = JsonSerializer.Serialize(alerts);
            // A new transfer object with the same id and fields, so the event carries the
            // measurement as it would be stored rather than the one the screen holds.
            var measurement = new MeasurementTO { Id = measured.Id, SampleName = measured.SampleName, MeasurementType = measured.MeasurementType, AppType = measured.AppType, AppTypeSearchable = measured.AppTypeSearchable, Spectrum = measured.Spectrum, Blob = blob.SerializeToBytes() };
            Host.Events.GetEvent<PubSubEvent<IAnalysisAlertEvent>>().Publish(new AlertEvent { MeasurementId = measured.Id, Measurement = measurement, AlertMetaDataList = alerts.ToList() });
        }

        private class AlertEvent : IAnalysisAlertEvent
        {
            public Guid MeasurementId { get; set; }

            public MeasurementTO Measurement { get; set; }

            public List<AlertMetaData> AlertMetaDataList { get; set; }
        }

        /// <summary>
        /// Stands for the contaminant screen's view model, which is WPF: it keeps what it was opened
        /// with, holds the measure screen while open and gives it back on GoBack.
        /// </summary>
        private class AnalysisScreen : INavigationAware
        {
            /// <summary>
            /// Static, so it outlives the instance; tests in this assembly do not run in parallel,
            /// which keeps one test's screen from being read by another.
            /// </summary>
            public static AnalysisScreen Last { get; private set; }

            public NavigationParameters Parameters { get; private set; }

            public void OnNavigatedTo(NavigationContext navigationContext)
            {
                Last = this;
                // The Callback parameter must be an Action<bool>; if it is missing, the indexer
                // gives null and the call throws, which the region's navigation reports as a
                // failed result.
                Parameters = navigationContext.Parameters;
                ((Action<bool>)Parameters["Callback"])(false);
            }

            /// <summary>
            /// Always true, so a second navigation would reuse this screen while the region still
            /// holds it.
            /// </summary>
            public bool IsNavigationTarget(NavigationContext navigationContext) => true;

            public void OnNavigatedFrom(NavigationContext navigationContext)
            {
            }

            /// <summary>
            /// The callback is answered before the region is emptied; RemoveAll also clears the
            /// active view, so the host shows nothing.
            /// </summary>
            public void GoBack(IRegionManager regionManager)
            {
                ((Action<bool>)Parameters["Callback"])(true);
                regionManager.Regions["ContaminationRegion"].RemoveAll();
            }
        }
    }
}
