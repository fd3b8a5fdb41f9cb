using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.CommonUI.PlotView;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// A measure screen. Navigating to it picks the processor that serves it: for a live run the
    /// class named {ApplicationType}MeasureProcessor, for stored measurements (the "MeasurementTOs"
    /// parameter) {ApplicationMajorType}HistoryProcessor, in the view model's namespace, matched
    /// without regard to case.
    /// </summary>
    public abstract class ViewModelBase<TData> : BindableBase, IConfirmNavigationRequest where TData : SpectralDataBase
    {
        private TData _selectedSpectralData;
        private bool _isPageAvailable = true;

        protected ViewModelBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager, IEventAggregator eventAggregator,
            IDialogService dialogService, IDataEngineClient dataEngineClient)
        {
            RegionManager = regionManager;
            DialogService = dialogService;
            DataEngineClient = dataEngineClient;
            Logger = ServiceLocator.Current.GetInstance<ILoggerFactory>().CreateLogger(GetType().Name);
            Extensions.UiContext ??= SynchronizationContext.Current;
        }

        public MeasureHeaderViewModel HeaderViewModel { get; } = new MeasureHeaderViewModel();

        public SpectralDataViewModel<TData> ChartViewModel { get; } = new SpectralDataViewModel<TData>();

        public ObservableCollection<TData> SpectralDataList => ChartViewModel.SpectralDataList;

        public TData SelectedSpectralData
        {
            get => _selectedSpectralData;
            set => SetProperty(ref _selectedSpectralData, value);
        }

        public string ApplicationType { get; set; }

        public string ApplicationMajorType { get; set; }

        public IAppProcessor AppProcessor { get; private set; }

        /// <summary>
        /// False while another screen is open over this one; Blank and Measure wait for it.
        /// </summary>
        public bool IsPageAvailable
        {
            get => _isPageAvailable;
            set
            {
                SetProperty(ref _isPageAvailable, value);
                HeaderViewModel.BlankCommand?.RaiseCanExecuteChanged();
                HeaderViewModel.MeasureCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsFromHistory { get; private set; }

        public InstrumentMeasureStatus InstrumentMeasureStatus { get; set; }

        public abstract int WavelengthStart { get; protected set; }

        public abstract int WavelengthEnd { get; protected set; }

        protected IRegionManager RegionManager { get; }

        protected IDialogService DialogService { get; }

        protected IDataEngineClient DataEngineClient { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Shows the newest row in the chart, beside the rows already shown in overlay mode.
        /// </summary>
        public virtual void UpdateExperimentWithMeasurementData(MeasurementTO measurementTo, bool isAfterBlank)
        {
            if (!ChartViewModel.IsOverlayMode)
            {
                ChartViewModel.SelectedSpectralRowIds.Clear();
            }

            ChartViewModel.SelectedSpectralRowIds.Add(measurementTo.Id);
            ChartViewModel.PopulateSeries();
        }

        public virtual void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
        }

        protected virtual void ResetWhenExit()
        {
        }

        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        /// <summary>
        /// One view and view model serve every application type, so each navigation reuses them.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            var history = navigationContext.Parameters["MeasurementTOs"] as List<MeasurementTO>;
            IsFromHistory = history != null;
            var processorName = IsFromHistory ? ApplicationMajorType + "HistoryProcessor" : ApplicationType + "MeasureProcessor";
            var processorType = GetType().Assembly.GetType($"{GetType().Namespace}.{processorName}", true, true);
            AppProcessor = (IAppProcessor)Activator.CreateInstance(processorType);
            AppProcessor.Attach(this);
            AppProcessor.OnNavigatedTo(navigationContext);
        }

        /// <summary>
        /// Leaving the screen saves its setup, stops its processor and clears the run.
        /// </summary>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            AppProcessor?.SaveExperimentSetup();
            AppProcessor?.UnsubscribeEvents();
            AppProcessor?.CleanUp();
            ResetWhenExit();
        }
    }

    /// <summary>
    /// What a measure screen asks of the processor that serves it.
    /// </summary>
    public interface IAppProcessor
    {
        List<MeasurementTO> MeasurementTOs { get; }

        void Attach(object viewModel);

        void OnNavigatedTo(NavigationContext navigationContext);

        void SaveExperimentSetup();

        void UnsubscribeEvents();

        void CleanUp();

        void PrintData();
    }

    /// <summary>
    /// A measure view, such as the nucleic acid or the microarray one.
    /// </summary>
    public interface IMeasureView
    {
    }
}
