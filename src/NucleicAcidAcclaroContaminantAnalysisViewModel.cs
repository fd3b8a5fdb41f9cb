/*
 * Builds the contaminant analysis screen from a measured nucleic acid sample. On navigation it
 * reads a callback, a sample name and spectral data from the navigation parameters. It turns the
 * data and its deconvolution result into rows of the overlay chart's list: the original, then the
 * corrected row, then each impurity. It then refreshes the plotted selection. Grid selection
 * arrives through SpectralDataSelectionHandleCommand, which copies the selected rows and hands
 * their ids to the chart. The callback receives false on entry and true on going back, when every
 * view in the contamination region is removed.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using NanoDropOne.Clients.Core.Interfaces.Security;
    using Pegasus.Client.Core.CommonUI.Header;
    using Pegasus.Client.Core.CommonUI.PlotView;
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Infrastructure.Services;
    using Pegasus.Client.Core.Messaging;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Client.Core.ViewObjects;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Media;

    public class NucleicAcidAcclaroContaminantAnalysisViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Index into _legendColors for the next colored row. It is incremented once per row that
        /// gets an icon color and wrapped by the palette size, so with five colors the sixth
        /// colored row reuses the first color.
        /// </summary>
        private int _currentColorIndex;
        /// <summary>
        /// Sample data received in OnNavigatedTo; DeconvolutionToSpectral reads it and needs it to
        /// be non-null.
        /// </summary>
        private NucleicAcidSpectralData _nucleicAcidSpectralData;
        private List<Color> _legendColors;
        /// <summary>
        /// Callback taken from the navigation parameters; invoked with false on arrival and with
        /// true in GoBack, and skipped when null.
        /// </summary>
        private Action<bool> _measurementCallback;
        private ContaminationSpectralData _selectedSpectralData;
        private ObservableCollection<ContaminationSpectralData> _selectedSpectralDataList;
        private DelegateCommand<IList> _spectralDataSelectionHandleCommand;

        public HeaderTemplateViewModel HeaderTemplateViewModel { get; set; }

        /// <summary>
        /// Owns both the row list and the ids of the selected rows; the constructor creates it in
        /// overlay mode.
        /// </summary>
        public SpectralDataViewModel<ContaminationSpectralData> ChartViewModel { get; }

        public ObservableCollection<ContaminationSpectralData> SpectralDataList
        {
            get { return ChartViewModel.SpectralDataList; }
        }

        public ContaminationSpectralData SelectedSpectralData
        {
            get
            {
                return _selectedSpectralData;
            }
            set
            {
                // The reference check returns before SetProperty, so reassigning the current row
                // raises no change notification.
                if (_selectedSpectralData == value)
                {
                    return;
                }

                SetProperty(ref _selectedSpectralData, value);
            }
        }

        public ObservableCollection<ContaminationSpectralData> SelectedSpectralDataList
        {
            get
            {
                // Created on first read, so readers get null only if null is assigned through the
                // setter.
                return _selectedSpectralDataList ?? (_selectedSpectralDataList = new ObservableCollection<ContaminationSpectralData>());
            }

            set
            {
                SetProperty(ref _selectedSpectralDataList, value);
            }
        }

        public DelegateCommand<IList> SpectralDataSelectionHandleCommand
        {
            // Created once on first access and routed to SpectralDataSelectionChanged with the
            // list of selected items.
            get { return _spectralDataSelectionHandleCommand ?? (_spectralDataSelectionHandleCommand = new DelegateCommand<IList>(SpectralDataSelectionChanged)); }
        }

        public NucleicAcidAcclaroContaminantAnalysisViewModel(IRegionManager regionManager,
                                                       IEventAggregator eventAggregator,
                                                       ISecurityService securityService,
                                                       IFileDialogService fileDialogService,
                                                       IDispatcherService dispatcherService,
                                                       IInstrumentConfigClient instrumentConfigClient)
        {
            _regionManager = regionManager;
            // Overlay mode makes SpectralDataSelectionChanged keep the previous selection when the
            // new one is empty, instead of clearing it.
            ChartViewModel = new SpectralDataViewModel<ContaminationSpectralData>
            {
                IsOverlayMode = true
            };

            HeaderTemplateViewModel = new HeaderTemplateViewModel(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient) { GoBackCommand = new DelegateCommand<string>(GoBack) };

            // Palette cycled by _currentColorIndex to color the icons of rows that carry a
            // plottable vector.
            _legendColors = new List<Color>
            {
                Color.FromRgb(0x4C, 0xCD, 0x0A),
                Color.FromRgb(0xCC, 0xCC, 0x00),
                Color.FromRgb(0xF6, 0x3E, 0x00),
                Color.FromRgb(0xB2, 0x66, 0xFF),
                Color.FromRgb(0xEE, 0x7B, 0x00)
            };
        }

        /// <summary>
        /// Serializes SpectralDataSelectionChanged so two calls cannot replace the selected list at
        /// the same time.
        /// </summary>
        private readonly object _lockObj = new object();

        private void SpectralDataSelectionChanged(IList selectedItems)
        {
            lock (_lockObj)
            {
                // Outside overlay mode the previous selection is cleared first, so an empty
                // selection also empties the list. In overlay mode the early return below leaves
                // the old selection in place.
                if (ChartViewModel.IsOverlayMode == false)
                {
                    if (SelectedSpectralDataList.Count != 0)
                    {
                        SelectedSpectralDataList.Clear();
                    }
                }

                if (selectedItems == null || selectedItems.Count == 0)
                {
                    return;
                }

                // A new collection is built and then assigned, so SetProperty raises one change
                // for the whole selection. Items that are not ContaminationSpectralData become
                // null entries through the as cast.
                var tempSampleSpectralDataList = new ObservableCollection<ContaminationSpectralData>();

                foreach (var item in selectedItems)
                {
                    tempSampleSpectralDataList.Add(item as ContaminationSpectralData);
                }

                SelectedSpectralDataList = tempSampleSpectralDataList;
                UpdatePlotViewsOnSelectionChanged();
            }
        }

        private void UpdatePlotViewsOnSelectionChanged()
        {
            if (SelectedSpectralDataList == null)
            {
                return;
            }

            // An empty list or any null entry clears the chart's selected ids before the series
            // are rebuilt. OnNavigatedTo reaches this case while SelectedSpectralData is still
            // null, because it passes a one-item list holding null.
            if (SelectedSpectralDataList.Count == 0 || SelectedSpectralDataList.Any(s => s == null))
            {
                ChartViewModel.SelectedSpectralRowIds.Clear();

                ChartViewModel.PopulateSeries();
                return;
            }

            // The chart identifies selected rows by their Id.
            ChartViewModel.SelectedSpectralRowIds = SelectedSpectralDataList.Select(i => i.Id).ToList();
            ChartViewModel.PopulateSeries();
        }

        /// <summary>
        /// Appends rows to the chart list: the original sample first, then exactly one corrected
        /// row, then one row per impurity. Only rows with a spectrum get an icon color. With a
        /// plottable corrected row and one positive impurity, the first run therefore uses palette
        /// entries 0, 1 and 2. Requires _nucleicAcidSpectralData to be set.
        /// </summary>
        private void DeconvolutionToSpectral()
        {
            // The original row is always added, with the concentration formatted to one decimal
            // and both ratios to two.
            var selectedOriginalSpectralData = new ContaminationSpectralData
            {
                SampleName = Strings.Original,
                StrAvgConc = _nucleicAcidSpectralData.AvgConc.ToString("F1"),
                StrAgvA260230 = _nucleicAcidSpectralData.AvgA260230.ToString("F2"),
                StrAgvA260280 = _nucleicAcidSpectralData.AvgA260280.ToString("F2"),
                DataVector = _nucleicAcidSpectralData.DataVector,
                IconColor = new SolidColorBrush(this._legendColors[this._currentColorIndex++ % this._legendColors.Count])
            };

            ChartViewModel.SpectralDataList.Add(selectedOriginalSpectralData);

            var deconvolutionData = _nucleicAcidSpectralData.DeconvolutionData;
            // Error text takes priority: the corrected row shows it in place of a concentration,
            // has no vector and gets no color, so the color index does not advance.
            if (!string.IsNullOrEmpty(deconvolutionData?.PureAvrConcErrorText))
            {
                var selectedCorrectedSpectralData = new ContaminationSpectralData
                {
                    SampleName = Strings.Corrected,
                    StrAvgConc = deconvolutionData.PureAvrConcErrorText,
                    VectorIsValid = false,
                    PurityConfidenceLevel = string.Empty,
                    DataVector = null
                };

                ChartViewModel.SpectralDataList.Add(selectedCorrectedSpectralData);
            }
            else if (deconvolutionData?.PureSpectrum != null && deconvolutionData.PureAvrConc > 0)
            {
                // Reached only without error text, with a pure spectrum and a positive
                // concentration; this is the only case that plots the corrected spectrum. A
                // confidence level of zero or less is shown blank.
                var selectedCorrectedSpectralData = new ContaminationSpectralData
                {
                    SampleName = Strings.Corrected,
                    StrAvgConc = deconvolutionData.PureAvrConc.ToString("F1"),
                    PurityConfidenceLevel = deconvolutionData.PurityConfidenceLevel > 0 ? deconvolutionData.PurityConfidenceLevel.ToString("F1") : string.Empty,
                    DataVector = deconvolutionData.PureSpectrum,
                    IconColor = new SolidColorBrush(this._legendColors[this._currentColorIndex++ % this._legendColors.Count])
                };

                ChartViewModel.SpectralDataList.Add(selectedCorrectedSpectralData);
            }
            else
            {
                // Fallback when the deconvolution data is missing, has no pure spectrum or has a
                // non-positive concentration. The row shows Not Available without a vector, but a
                // positive confidence level is still displayed.
                var selectedCorrectedSpectralData = new ContaminationSpectralData
                {
                    SampleName = Strings.Corrected,
                    StrAvgConc = Strings.NotAvailable,
                    VectorIsValid = false,
                    PurityConfidenceLevel = deconvolutionData?.PurityConfidenceLevel > 0 ? deconvolutionData.PurityConfidenceLevel.ToString("F1") : string.Empty,
                    DataVector = null
                };

                ChartViewModel.SpectralDataList.Add(selectedCorrectedSpectralData);
            }

            // Impurity rows follow the corrected row in the order the deconvolution data lists
            // them.
            if (deconvolutionData?.Impurities != null && deconvolutionData.Impurities.Any())
            {
                foreach (var impurity in deconvolutionData.Impurities)
                {
                    // With Species set to "OFF", RNA and DNA components are left out entirely
                    // rather than listed as impurities.
                    if (!string.IsNullOrEmpty(_nucleicAcidSpectralData.Species) && _nucleicAcidSpectralData.Species.Equals("OFF") && (impurity.ImpurityComponentName.Equals("RNA") || impurity.ImpurityComponentName.Equals("DNA")))
                    {
                        continue;
                    }

                    // Only a positive concentration produces a plotted, colored row. Zero or a
                    // negative value gives a Not Available row without a vector.
                    if (impurity.ImpurityConcentration > 0)
                    {
                        var selectedImpuritySpectralData = new ContaminationSpectralData
                        {
                            SampleName = impurity.ImpurityComponentName,
                            PurityConfidenceLevel = impurity.ImpurityConfidenceLevel,
                            DataVector = impurity.ImpuritySpectrum,
                            IconColor = new SolidColorBrush(this._legendColors[this._currentColorIndex++ % this._legendColors.Count])
                        };

                        // Components whose name contains the deconImpurityGUHCL or
                        // deconImpurityGUITC resource string show their value in ConcmM; all
                        // others use StrAgvA260.
                        if (impurity.ImpurityComponentName.Contains(NDO.Resources.NDOStrings.deconImpurityGUHCL) || impurity.ImpurityComponentName.Contains(NDO.Resources.NDOStrings.deconImpurityGUITC))
                        {
                            selectedImpuritySpectralData.ConcmM = impurity.ImpurityConcentration.ToString("F2");
                        }
                        else
                        {
                            selectedImpuritySpectralData.StrAgvA260 = impurity.ImpurityConcentration.ToString("F2");
                        }

                        ChartViewModel.SpectralDataList.Add(selectedImpuritySpectralData);
                    }
                    else
                    {
                        var selectedImpuritySpectralData = new ContaminationSpectralData
                        {
                            SampleName = impurity.ImpurityComponentName,
                            VectorIsValid = false,
                            PurityConfidenceLevel = string.Empty,
                            DataVector = null
                        };

                        // Uses the same column choice as for positive concentrations, so Not
                        // Available lands in the column that component would normally fill.
                        if (impurity.ImpurityComponentName.Contains(NDO.Resources.NDOStrings.deconImpurityGUHCL) || impurity.ImpurityComponentName.Contains(NDO.Resources.NDOStrings.deconImpurityGUITC))
                        {
                            selectedImpuritySpectralData.ConcmM = Strings.NotAvailable;
                        }
                        else
                        {
                            selectedImpuritySpectralData.StrAgvA260 = Strings.NotAvailable;
                        }

                        ChartViewModel.SpectralDataList.Add(selectedImpuritySpectralData);
                    }
                }
            }
        }

        private void GoBack(string para)
        {
            // The caller receives true before the contamination region's views are removed,
            // matching the false it received on arrival.
            _measurementCallback?.Invoke(true);
            _regionManager.Regions["ContaminationRegion"].RemoveAll();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A parameter of the wrong type becomes null through the as cast, and a null callback
            // is simply not invoked.
            _measurementCallback = navigationContext.Parameters["Callback"] as Action<bool>;

            _measurementCallback?.Invoke(false);
            HeaderTemplateViewModel.SubTitle = navigationContext.Parameters["SampleName"] as string;

            // The data must be assigned before DeconvolutionToSpectral reads it, and the rows must
            // exist before the selection refresh below.
            _nucleicAcidSpectralData = navigationContext.Parameters["SpectralData"] as NucleicAcidSpectralData;
            DeconvolutionToSpectral();
            // Refreshes the chart for the current SelectedSpectralData; when it is null, the
            // chart's selected ids are cleared.
            SpectralDataSelectionChanged(new List<ContaminationSpectralData> { SelectedSpectralData });
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation to the view
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
