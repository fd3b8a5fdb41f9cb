/*
 * Holds the processors that serve a measure screen and are picked by ViewModelBase. The view model
 * creates one, calls Attach and then OnNavigatedTo; Attach must come first, because
 * HeaderViewModel reads through ViewModel. The live processor wires Blank, Measure and Setup and
 * subscribes to the engine's progress event, and each event appends a measurement and its rows.
 * The history processor loads its measurements from the navigation parameters at once. Both keep
 * MeasurementTOs, which CleanUp empties when the screen is left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// What the live and the history processors share: the screen they serve, its measurements and
    /// the header's print button.
    /// </summary>
    public abstract class AppProcessorBase<TData, TViewModel> : IAppProcessor
        where TData : SpectralDataBase
        where TViewModel : ViewModelBase<TData>
    {
        protected AppProcessorBase(IEventAggregator eventAggregator, IDialogService dialogService)
        {
            EventAggregator = eventAggregator;
            DialogService = dialogService;
            // The logger is named after the concrete processor type. It needs ServiceLocator to
            // have a provider, which Host sets.
            Logger = ServiceLocator.Current.GetInstance<ILoggerFactory>().CreateLogger(GetType().Name);
        }

        /// <summary>
        /// Null until Attach runs.
        /// </summary>
        public TViewModel ViewModel { get; private set; }

        public TViewModel ConcreteViewModel => ViewModel;

        public MeasureHeaderViewModel HeaderViewModel => ViewModel.HeaderViewModel;

        /// <summary>
        /// Filled in arrival order, blanks and samples mixed; NextSampleName and the history
        /// lookups count on this order.
        /// </summary>
        public List<MeasurementTO> MeasurementTOs { get; } = new List<MeasurementTO>();

        /// <summary>
        /// The experiment's name as the header shows it.
        /// </summary>
        public string ExperimentName => HeaderViewModel.ExperimentName;

        protected IEventAggregator EventAggregator { get; }

        protected IDialogService DialogService { get; }

        protected ILogger Logger { get; }

        public void Attach(object viewModel)
        {
            // Throws InvalidCastException if given a view model of another type.
            ViewModel = (TViewModel)viewModel;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Clears every header command so a history screen shows no Blank, Measure or Setup.
            // The live subclass sets them again after this call.
            HeaderViewModel.IsSetupVisible = false;
            HeaderViewModel.BlankCommand = null;
            HeaderViewModel.MeasureCommand = null;
            HeaderViewModel.SetupCommand = null;
            HeaderViewModel.PrintCommand = new DelegateCommand(PrintData);
        }

        public virtual void SaveExperimentSetup()
        {
        }

        public virtual void UnsubscribeEvents()
        {
        }

        /// <summary>
        /// Leaves the screen as a fresh one would be. The chart is rebuilt with no selected rows,
        /// and the status returns to None, so Measure stays off until a new blank.
        /// </summary>
        public virtual void CleanUp()
        {
            MeasurementTOs.Clear();
            Extensions.RunOnUI(() => ViewModel.SpectralDataList.Clear());
            ViewModel.SelectedSpectralData = null;
            ViewModel.ChartViewModel.SelectedSpectralRowIds.Clear();
            ViewModel.ChartViewModel.PopulateSeries();
            ViewModel.InstrumentMeasureStatus = InstrumentMeasureStatus.None;
        }

        public virtual void PrintData()
        {
        }
    }

    /// <summary>
    /// Runs a live measure screen: the header's Blank and Measure send to the measure engine, and
    /// each finished measurement becomes rows of the screen.
    /// </summary>
    public abstract class AppMeasureProcessorBase<TData, TViewModel> : AppProcessorBase<TData, TViewModel>
        where TData : SpectralDataBase
        where TViewModel : ViewModelBase<TData>
    {
        protected AppMeasureProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager, IEventAggregator eventAggregator,
            IDialogService dialogService, IDataEngineClient dataEngineClient, ISignatureEngineClient signatureEngineClient)
            : base(eventAggregator, dialogService)
        {
            MeasureEngineClient = measureEngineClient;
        }

        /// <summary>
        /// True by default, so a screen with no setup step counts as ready.
        /// </summary>
        public bool IsSetupCompleted { get; set; } = true;

        /// <summary>
        /// Unset from the moment a sample is sent until its result is shown, so the analysis of a
        /// sample is not applied before its row exists.
        /// </summary>
        public ManualResetEvent AnalysisAlertEvent { get; } = new ManualResetEvent(true);

        protected IMeasureEngineClient MeasureEngineClient { get; }

        /// <summary>
        /// The base call runs first and clears the header; these lines then set the live commands
        /// on the cleared header.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            HeaderViewModel.NextSampleName = NextSampleName();
            // Blank needs only the page to be free, not an earlier measurement.
            HeaderViewModel.BlankCommand = new DelegateCommand(() => SendBlankMeasureCommand(), () => ViewModel.IsPageAvailable);
            HeaderViewModel.MeasureCommand = new DelegateCommand(MeasureSample, CanMeasureSampleExecute);
            HeaderViewModel.SetupCommand = new DelegateCommand(ShowSetupDialog);
            // Paired with UnsubscribeEvents, which OnNavigatedFrom calls.
            SubscribeEvents();
        }

        public abstract bool SendBlankMeasureCommand();

        public abstract bool SendSampleMeasureCommand();

        /// <summary>
        /// A sample needs a blank first, and the screen must not be covered by another one.
        /// </summary>
        public virtual bool CanMeasureSampleExecute()
        {
            // InstrumentMeasureStatus leaves None with the first finished measurement, which is
            // normally the blank.
            return ViewModel.IsPageAvailable && ViewModel.InstrumentMeasureStatus != InstrumentMeasureStatus.None;
        }

        public virtual void ShowSetupDialog()
        {
        }

        public virtual void SubscribeEvents()
        {
            EventAggregator.GetEvent<PubSubEvent<ISampleMeasurementProgressEvent>>().Subscribe(HandleSampleMeasurementProgressEvent);
        }

        public override void UnsubscribeEvents()
        {
            EventAggregator.GetEvent<PubSubEvent<ISampleMeasurementProgressEvent>>().Unsubscribe(HandleSampleMeasurementProgressEvent);
        }

        public virtual DialogParameters CreateParametersForEndExperiment()
        {
            // ToList hands the dialog a copy, so a later CleanUp does not empty it.
            return new DialogParameters
            {
                { "ExperimentName", HeaderViewModel.ExperimentName },
                { "MeasurementTOs", MeasurementTOs.ToList() }
            };
        }

        /// <summary>
        /// Keeps the finished measurement, adds its rows, selects the newest and lets the screen
        /// update itself.
        /// </summary>
        protected virtual void HandleSampleMeasurementProgressEvent(ISampleMeasurementProgressEvent progressEvent)
        {
            var measurementTo = progressEvent.Measurement;
            // Exact text compare: only "Blank" counts as a blank, and anything else is treated as
            // a sample.
            var isBlank = measurementTo.MeasurementType == "Blank";
            MeasurementTOs.Add(measurementTo);
            ViewModel.InstrumentMeasureStatus = isBlank ? InstrumentMeasureStatus.BlankMeasured : InstrumentMeasureStatus.SampleMeasured;
            // The rows are built on the calling thread; only the collection change goes to the UI.
            var spectralDataList = GetSpectralDataList(measurementTo);
            Extensions.RunOnUI(() =>
            {
                ViewModel.SpectralDataList.AddRange(spectralDataList);
                ViewModel.SelectedSpectralData = spectralDataList.LastOrDefault();
            });
            // Recomputed after the measurement is added: after the first sample the count is 1, so
            // the header shows "Sample 2".
            HeaderViewModel.NextSampleName = NextSampleName();
            ViewModel.UpdateExperimentWithMeasurementData(measurementTo, isBlank);
            // The status just changed, so Measure re-checks CanMeasureSampleExecute; after a blank
            // this turns Measure on.
            HeaderViewModel.MeasureCommand?.RaiseCanExecuteChanged();
            // Set last, once the rows and the chart are updated, so whatever waits on the analysis
            // finds the sample's row.
            AnalysisAlertEvent.Set();
        }

        protected abstract List<TData> GetSpectralDataList(MeasurementTO measurementTo);

        private void MeasureSample()
        {
            // Reset before sending, so the event stays unset from the send until the result
            // handler sets it.
            AnalysisAlertEvent.Reset();
            SendSampleMeasureCommand();
        }

        /// <summary>
        /// Blanks do not count: with one blank and no samples this gives "Sample 1".
        /// </summary>
        private string NextSampleName() => $"Sample {MeasurementTOs.Count(m => m.MeasurementType == "Sample") + 1}";
    }

    /// <summary>
    /// Shows stored measurements again: the navigation hands them over as "MeasurementTOs".
    /// </summary>
    public abstract class AppHistoryProcessorBase<TData, TViewModel> : AppProcessorBase<TData, TViewModel>
        where TData : SpectralDataBase
        where TViewModel : ViewModelBase<TData>
    {
        protected AppHistoryProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager, IEventAggregator eventAggregator,
            IDialogService dialogService, IDataEngineClient dataEngineClient, ISignatureEngineClient signatureEngineClient)
            : base(eventAggregator, dialogService)
        {
        }

        /// <summary>
        /// The row of the newest sample, or null when there is none.
        /// </summary>
        public TData LastSampleSpectralData { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // ViewModelBase picks a history processor only when this parameter is present, so the
            // list is there.
            MeasurementTOs.AddRange(navigationContext.Parameters.GetValue<List<MeasurementTO>>("MeasurementTOs"));
            var spectralDataList = GetSpectralDataList();
            var lastSample = MeasurementTOs.LastOrDefault(m => m.MeasurementType == "Sample");
            // Matched by Id. It is null when no sample was stored or no row carries that sample's
            // Id; if several rows share the Id, the first is taken.
            LastSampleSpectralData = spectralDataList.FirstOrDefault(d => lastSample != null && d.Id == lastSample.Id);
            Extensions.RunOnUI(() =>
            {
                ViewModel.SpectralDataList.AddRange(spectralDataList);
                ViewModel.SelectedSpectralData = spectralDataList.LastOrDefault();
            });
            // Runs after the rows are queued on the UI context.
            ViewModel.UpdateExperimentWithHistoryData(MeasurementTOs);
        }

        protected abstract List<TData> GetSpectralDataList();
    }
}
