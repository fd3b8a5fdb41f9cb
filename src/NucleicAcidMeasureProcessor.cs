/*
 * Serves as the shared base for nucleic-acid measurement screens, generic over the concrete view
 * model type. It turns view model and header state into NucleicAcidSettings for blank and sample
 * commands sent through the measure engine client. Sample measurement is allowed only when the
 * baseline wavelength is valid. Stored measurements and spectral data are updated when analysis
 * alerts arrive. SubscribeEvents and UnsubscribeEvents must be paired so the alert handler is
 * attached only while the screen is active, and OnNavigatedTo fills the dynamic column list that
 * sample settings read and CleanUp clears.
 */
using System.Linq;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Report;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using Pegasus.Client.Core.CommonUI.PlotView;
using Pegasus.Common.Constants;
using NanoDropOne.Clients.Core.Interfaces;
using System.Collections.ObjectModel;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public abstract class NucleicAcidMeasureProcessor<T> : AppMeasureProcessorBase<NucleicAcidSpectralData, T>
        where T : NucleicAcidMeasureViewModel
    {
        /// <summary>
        /// The parameterless constructor resolves every dependency from the global service locator,
        /// which must be configured before this runs.
        /// </summary>
        public NucleicAcidMeasureProcessor() :
            this(ServiceLocator.Current.GetInstance<IMeasureEngineClient>(), ServiceLocator.Current.GetInstance<IRegionManager>(),
                ServiceLocator.Current.GetInstance<IEventAggregator>(), ServiceLocator.Current.GetInstance<IDialogService>(), ServiceLocator.Current.GetInstance<IDataEngineClient>(), ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }
       
        public NucleicAcidMeasureProcessor(IMeasureEngineClient measureEngineClient, IRegionManager regionManager, IEventAggregator eventAggregator,
            IDialogService dialogService, IDataEngineClient dataEngineClient , ISignatureEngineClient signatureEngineClient) :
            base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        public override bool SendBlankMeasureCommand()
        {
            // Outside overlay mode a new blank clears the row selection and redraws the chart
            // series before the command is sent; in overlay mode the current plot is kept.
            if (!ViewModel.ChartViewModel.IsOverlayMode)
            {
                ViewModel.ChartViewModel.SelectedSpectralRowIds.Clear();
                ViewModel.ChartViewModel.PopulateSeries();
            }

            Logger.LogDebug($"{ViewModel.ApplicationType} blank command was sent");
            // Blank settings carry only path length, beam path and app name; baseline, factor and
            // column options are set only for samples.
            var settings = new NucleicAcidSettings
            {
                CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
                BeamPath = HeaderViewModel.Location,
                SearchableAppName = ConcreteViewModel.ApplicationType
            };

            MeasureEngineClient.StartNucleicAcidBlankMeasurement(settings);
            // True means only that the command was issued, not that the measurement succeeded.
            return true;
        }

        public override bool CanMeasureSampleExecute()
        {
            // Both the base checks and the baseline check must pass for the sample command to be
            // enabled.
            return base.CanMeasureSampleExecute() && IsBaselineAndAnalyticalWavelengthValid();
        }

        private bool IsBaselineAndAnalyticalWavelengthValid()
        {
            // An invalid baseline wavelength blocks measuring only when baseline correction is
            // turned on; with it off the wavelength is ignored.
            if (ConcreteViewModel.IsBaselineCorrectionChecked && !ConcreteViewModel.IsBaselineWavelengthValid)
            {
                return false;
            }
            return true;
        }

        public override bool SendSampleMeasureCommand()
        {
            // Settings mirror the current form state; DynamicColumns keeps only the names of
            // checked columns, in the order of DynamicColumnSource.
            var settings = new NucleicAcidSettings
            {
                BaselineCorrectionIsChecked = ConcreteViewModel.IsBaselineCorrectionChecked,
                BaseLineCorrectionWavelength = ConcreteViewModel.BaselineCorrectionWavelength,
                BeamPath = HeaderViewModel.Location,
                CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
                Factor = ConcreteViewModel.Factor,
                DynamicColumns = ConcreteViewModel.DynamicColumnSource.Where(i => i.IsChecked).Select(i => i.ColumnName).ToList(),
                SearchableAppName = ConcreteViewModel.ApplicationType,
                OligoSequence = ConcreteViewModel.OligoSequence,
                Species = ConcreteViewModel.Species,
            };

            // For "oDNA" or "oRNA" the factor comes from the oligo setup and overwrites the
            // general Factor set above; other app types keep the general value.
            if (ConcreteViewModel.ApplicationType == "oDNA" || ConcreteViewModel.ApplicationType == "oRNA")
            {
                settings.Factor = ConcreteViewModel.OligoSetup.Factor;
            }

            Logger.LogDebug("Sample measure command was sent.");
            // The sample takes the header's next sample name.
            MeasureEngineClient.StartNucleicAcidSampleMeasurement(HeaderViewModel.NextSampleName, settings);

            return true;
        }

        protected override void HandleSampleMeasurementProgressEvent(ISampleMeasurementProgressEvent progressEvent)
        {
            try
            {
                // Any exception from the base progress handling is logged by message and
                // swallowed, so it does not propagate out of the event handler.
                base.HandleSampleMeasurementProgressEvent(progressEvent);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }

        protected override List<NucleicAcidSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
        {
            // A live measurement maps to exactly one spectral data item; no deconvolution
            // extraction is done here, and HandleAnalysisAlertEvent runs it when alerts arrive.
            return new List<NucleicAcidSpectralData> { measurementTo.ToNucleicAcidSpectralData() };
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // Null-conditional because the column source may never have been assigned.
            ConcreteViewModel.DynamicColumnSource?.Clear();

            // The experiment name is cleared and wavelengths are reset after the base cleanup.
            HeaderViewModel.ExperimentName = "";
            ConcreteViewModel.ResetWavelengths();
        }

        public override void SubscribeEvents()
        {
            base.SubscribeEvents();
            // Unsubscribe below passes the same method, so the handler is removed by matching
            // delegate; both calls must stay paired.
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IAnalysisAlertEvent>>().Subscribe(HandleAnalysisAlertEvent);
        }

        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IAnalysisAlertEvent>>().Unsubscribe(HandleAnalysisAlertEvent);
        }

        private void HandleAnalysisAlertEvent(IAnalysisAlertEvent analysisAlertEvent)
        {
            // Waits up to 10 seconds (10 * 1000 ms) on the AnalysisAlertEvent handle; the result
            // is not checked, so after a timeout the handler continues anyway.
            AnalysisAlertEvent.WaitOne(10 * 1000);

            // Alerts with no metadata or an empty measurement id are dropped before any state
            // changes.
            if (analysisAlertEvent.AlertMetaDataList == null || analysisAlertEvent.AlertMetaDataList.Count == 0
                || analysisAlertEvent.MeasurementId == Guid.Empty)
            {
                Logger.LogDebug("The identification result is empty.");
                return;
            }

            // Replaces every stored measurement with this id by the alert's copy. RemoveAll then
            // Add leaves exactly one entry, now at the end of the list, and adds it even if none
            // existed before.
            MeasurementTOs.RemoveAll(m => m.Id == analysisAlertEvent.MeasurementId);
            MeasurementTOs.Add(analysisAlertEvent.Measurement);

            Logger.LogDebug("Receive IAnalysisAlertEvent @AlertMetaDataList", analysisAlertEvent.AlertMetaDataList);

            // The spectral row may not be in the view yet; in that case only MeasurementTOs has
            // been updated.
            var spectralData = ConcreteViewModel.SpectralDataList.FirstOrDefault(i => i.Id == analysisAlertEvent.MeasurementId);

            if (null == spectralData)
            {
                return;
            }

            // The alert metadata is copied into a new list, and deconvolution is then re-extracted
            // so the spectral data reflects the new alerts.
            spectralData.AlertMetaDataList = analysisAlertEvent.AlertMetaDataList.ToList();
            spectralData.ExtractNucleicAcidWibDeconvolution();
            Logger.LogDebug("NucleicAcid measure processor received alert List.{@AlertMetaDataList}", spectralData.AlertMetaDataList);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Dynamic columns are looked up by application type on each navigation to the view; a
            // null result leaves the existing DynamicColumnSource untouched.
            var dynamicColumns = DomainHelper.GetNucleicAcidDynamicColumns(ViewModel.ApplicationType);
            if (dynamicColumns != null)
            {
                // Sorted by Order, so the columns appear, and are later sent in sample settings,
                // in that sequence.
                var sortDynamicColumns = dynamicColumns.OrderBy(i => i.Order).ToList();
                ConcreteViewModel.DynamicColumnSource = new ObservableCollection<DynamicColumn>(sortDynamicColumns);
            }
        }

        public override void PrintData()
        {
            // This follows the same report flow as the history view: blanks are excluded, the
            // first non-blank measurement picks the template key, and failures are only logged.
            var captureTOs = MeasurementTOs.Where(i => i.MeasurementType != "Blank").ToList();
            if (captureTOs.Count > 0)
            {
                try
                {
                    var appType = captureTOs.First().AppType.Contains("MicroArray")
                        ? "MicroArray"
                        : captureTOs.First().AppTypeSearchable;

                    var reportTemplate = ServiceLocator.Current.GetInstance<IReportTemplate>(appType);

                    // Wavelengths are truncated to int for the report.
                    reportTemplate.SetAbsorbanceWavelengths(ConcreteViewModel.WavelengthValues.Select(i => (int)i).ToList());
                    reportTemplate.ViewReportTemplate(captureTOs);
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message);
                }

            }
        }

        public override DialogParameters CreateParametersForEndExperiment()
        {
            var parameters = base.CreateParametersForEndExperiment();

            // Adds the wavelengths as ints under the "WavelengthList" key to whatever parameters
            // the base returns.
            parameters.Add("WavelengthList", ConcreteViewModel.WavelengthValues.Select(i => (int)i).ToList());
            return parameters;
        }
    }
}
