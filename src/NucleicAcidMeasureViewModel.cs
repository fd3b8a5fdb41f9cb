/*
 * Holds the settings for a nucleic-acid measurement page (wavelength list, concentration unit,
 * baseline correction, contaminant species, dynamic columns), applies them to the loaded sample
 * spectra, and stores them in the workflow arguments of the last sample measurement. Edits to the
 * wavelength collection lead to UpdateAbsorbanceByWavelength, which reads one absorbance per
 * wavelength from each sample's data vector and, when the list is valid, calls UpdateBlobData.
 * UpdateBlobData writes the changed arguments into the cached measurement blob and through
 * DataEngineClient. Loading history reads the same arguments back to rebuild columns, wavelengths
 * and unit. OnNavigatedTo needs an ApplicationTypeName parameter, and ResetWhenExit restores
 * defaults for the next visit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DataVectorInterfaces;
using DataVectorOperations;
using Microsoft.Extensions.Logging;
using NServiceKit.Text;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class NucleicAcidMeasureViewModel : ViewModelBase<NucleicAcidSpectralData>
    {
        private bool _isBaselineWavelengthValid = false;

        private bool _hasContaminantDetection = false;

        private List<NucleicAcidUnit> _nucleicAcidsUnits;

        private ObservableCollection<DynamicColumn> _dynamicColumnSource;

        private NucleicAcidUnit _selectedUnit;
        /// <summary>
        /// Together with WavelengthEnd, this range appears only in the hint that SetToolTips shows
        /// while a wavelength is invalid; subclasses may change it through the protected setter.
        /// </summary>
        public override int WavelengthStart { get; protected set; } = 220;
        public override int WavelengthEnd { get; protected set; } = 350;
        public float Factor = 50f;

        /// <summary>
        /// The default of 340 is restored by ResetWhenExit and whenever baseline correction is
        /// unchecked while the entered wavelength is invalid.
        /// </summary>
        private float _baselineCorrectionWavelength = 340f;

        private bool _isBaselineCorrectionChecked = true;

        private bool _showDeconvolution = true;

        private bool _showSampleOk = true;

        private bool _isWavelengthValid = true;

        private List<double> _wavelengthValues;
        private ObservableCollection<WavelengthContainer> _wavelengths;

        private DelegateCommand<DynamicColumn> _toggleCheckColumnCommand;

        private DelegateCommand _updateBaselineCorrectionCommand;

        private DelegateCommand _showHelpDialogCommand;

        private DelegateCommand _showContaminationCommand;

        private string _species;

        private string _speciesSelectionTitle;

        private bool _isSpeciesSelectionVisible;

        private bool _isSpeciesGridSelectionVisible;

        private OligoSetup _oligoSetup;



        public bool IsBaselineWavelengthValid
        {
            get => _isBaselineWavelengthValid;
            set
            {
                SetProperty(ref _isBaselineWavelengthValid, value);
                RaisePropertyChanged(nameof(IsBaselineWavelengthValid));
                // Both header commands re-query CanExecute, so their enabled state follows this
                // flag as soon as it changes.
                HeaderViewModel.BlankCommand?.RaiseCanExecuteChanged();
                HeaderViewModel.MeasureCommand?.RaiseCanExecuteChanged();
                SetToolTips(value);
            }
        }


        public float BaselineCorrectionWavelength
        {
            get => _baselineCorrectionWavelength;
            set
            {
                // Validity is worked out and published before the new value is stored, so handlers
                // on the header still see the old wavelength in the field; it is recomputed on
                // every set, even when the value is unchanged.
                IsBaselineWavelengthValid = ((double)value).IsValidNucleicAcidBaseline();
                SetProperty(ref _baselineCorrectionWavelength, value);
            }
        }

        public bool IsBaselineCorrectionChecked
        {
            get => _isBaselineCorrectionChecked;
            set
            {
                SetProperty(ref _isBaselineCorrectionChecked, value);
                // Unchecking correction while the entry is invalid puts back the 340 default;
                // going through the property setter re-runs the validity check, so the header
                // commands and tooltips are judged against the default and not the rejected entry.
                if (!value && !IsBaselineWavelengthValid)
                {
                    BaselineCorrectionWavelength = 340;
                }
            }
        }

        public bool ShowDeconvolution
        {
            get => _showDeconvolution;
            set => SetProperty(ref _showDeconvolution, value);
        }

        public bool ShowSampleOk
        {
            get => _showSampleOk;
            set => SetProperty(ref _showSampleOk, value);
        }


        public bool HasContaminantDetection
        {
            get => _hasContaminantDetection;
            set => SetProperty(ref _hasContaminantDetection, value);
        }

        /// <summary>
        /// Loaded from DomainHelper on first read and cached for the lifetime of the view model.
        /// </summary>
        public List<NucleicAcidUnit> NucleicAcidUnits => _nucleicAcidsUnits ?? (_nucleicAcidsUnits = DomainHelper.GetNucleicAcidUnits());

        public ObservableCollection<DynamicColumn> DynamicColumnSource
        {
            get => _dynamicColumnSource;
            set => SetProperty(ref _dynamicColumnSource, value);
        }

        public NucleicAcidUnit SelectedUnit
        {
            get => _selectedUnit;
            set
            {
                SetProperty(ref _selectedUnit, value);
                // A new unit is pushed to every sample row and then saved through UpdateBlobData;
                // when no spectral data is loaded yet, as during construction, nothing is written.
                UpdateConcentrationValueBySelectedUnit(SelectedUnit);
            }
        }

        public bool IsWavelengthValid
        {
            get => _isWavelengthValid;
            set
            {
                SetProperty(ref _isWavelengthValid, value);
                RaisePropertyChanged(nameof(IsWavelengthValid));
                HeaderViewModel?.BlankCommand?.RaiseCanExecuteChanged();
                HeaderViewModel?.MeasureCommand?.RaiseCanExecuteChanged();
                SetToolTips(value);
            }
        }

        public List<double> WavelengthValues
        {
            // Never returns null: the first read creates an empty list, so UpdateBlobData can
            // project it even before any wavelength is entered.
            get => _wavelengthValues ?? (_wavelengthValues = new List<double>());
            private set => _wavelengthValues = value;
        }

        public ObservableCollection<WavelengthContainer> Wavelengths
        {
            get => _wavelengths;
            set => SetProperty(ref _wavelengths, value);
        }

        public DelegateCommand AddNewWavelengthCommand { get; set; }

        public DelegateCommand<WavelengthContainer> DeleteWavelengthCommand { get; set; }

        public DelegateCommand<DynamicColumn> ToggleCheckColumnCommand
        {
            get => _toggleCheckColumnCommand;
            set => SetProperty(ref _toggleCheckColumnCommand, value);
        }

        public DelegateCommand UpdateBaselineCorrectionCommand
        {
            get => _updateBaselineCorrectionCommand;
            set => SetProperty(ref _updateBaselineCorrectionCommand, value);
        }

        public DelegateCommand ShowHelpDialogCommand
        {
            get => _showHelpDialogCommand;
            set => SetProperty(ref _showHelpDialogCommand, value);
        }

        public DelegateCommand ShowContaminationCommand
        {
            get => _showContaminationCommand;
            set => SetProperty(ref _showContaminationCommand, value);
        }

        public string Species
        {
            get => _species;
            set
            {
                // Only "Mammal" and empty values change the field. "Mammal" on an empty species
                // sets it, and "Mammal" again toggles it back to empty (e.g. "" -> "Mammal" ->
                // ""). Null or empty clears it. Any other value, or "Mammal" while a different
                // species is set, keeps the current species, but the row updates below still run.
                if (value == "Mammal" && string.IsNullOrEmpty(_species))
                {
                    SetProperty(ref _species, value);
                }
                else if (value == "Mammal" && _species == "Mammal")
                {
                    SetProperty(ref _species, string.Empty);
                }
                else if (string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _species, string.Empty);
                }

                // Each row takes the current species, except rows whose Contaminants text is empty
                // or names neither "DNA" nor "RNA"; those get "None". For example, Contaminants
                // "Protein" gives "None" whatever species is chosen.
                foreach (var sampleDataInfo in SpectralDataList)
                {
                    sampleDataInfo.Species = _species;
                    if (string.IsNullOrEmpty(sampleDataInfo.Contaminants))
                    {
                        sampleDataInfo.Species = "None";
                    }
                    else if (!sampleDataInfo.Contaminants.Contains("DNA") && !sampleDataInfo.Contaminants.Contains("RNA"))
                    {
                        sampleDataInfo.Species = "None";
                    }
                }

                // The species grid is visible exactly when a species is set.
                if (string.IsNullOrEmpty(_species))
                {
                    IsSpeciesGridSelectionVisible = false;
                }
                else
                {
                    IsSpeciesGridSelectionVisible = true;
                }

                // Assigning each row's AlertMetaDataList to itself runs that property's setter
                // again with the current list, after the species above has changed.
                foreach (var item in SpectralDataList)
                {
                    item.AlertMetaDataList = item.AlertMetaDataList;
                }
            }
        }

        public string SpeciesSelectionTitle
        {
            get => _speciesSelectionTitle;
            set => SetProperty(ref _speciesSelectionTitle, value);
        }

        public bool IsSpeciesSelectionVisible
        {
            get => _isSpeciesSelectionVisible;
            set => SetProperty(ref _isSpeciesSelectionVisible, value);
        }

        public bool IsSpeciesGridSelectionVisible
        {
            get => _isSpeciesGridSelectionVisible;
            set => SetProperty(ref _isSpeciesGridSelectionVisible, value);
        }

        public OligoSetup OligoSetup
        {
            get => _oligoSetup;
            set => SetProperty(ref _oligoSetup, value);
        }

        public string OligoSequence
        {
            // Reads the sequence of whichever OligoSetup instance is current; the constructor and
            // ResetWhenExit each create a fresh one.
            get { return OligoSetup.Sequence; }
        }

        public DelegateCommand<string> SetSpeciesCommand { get; }

        public DelegateCommand<string> SetMammalCommand { get; }

        public NucleicAcidMeasureViewModel(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient)
        {
            // This major type selects the rules that the wavelength helpers and the alert-to-help
            // lookup apply.
            ApplicationMajorType = "NucleicAcid";
            HeaderViewModel.NameBaseEnabled = false;
            OligoSetup = new OligoSetup();

            ToggleCheckColumnCommand = new DelegateCommand<DynamicColumn>(ToggleCheckProcess);

            // Goes through the SelectedUnit setter, so the configured unit is applied to any
            // sample rows already present.
            SelectedUnit = DomainHelper.GetNucleicAcidUnitById(ConfigurationData.NucleicAcidUnit);

            ShowHelpDialogCommand = new DelegateCommand(ShowHelpDialog);

            // The contamination command can run only while its region is empty; see
            // CanShowContaminationView.
            ShowContaminationCommand = new DelegateCommand(ShowContaminationView, CanShowContaminationView);

            // Both commands call the same Species setter, so the toggle and clear rules there
            // apply to each.
            SetSpeciesCommand = new DelegateCommand<string>(SetSpecies);
            SetMammalCommand = new DelegateCommand<string>(SetMammal);

            // Creates the wavelength collection, its single focused entry and the add and delete
            // commands; AddNewWavelengthCommand stays null until this call.
            InitWavelengths();
        }

        private void SetSpecies(string species)
        {
            Species = species;
        }

        private void SetMammal(string species)
        {
            Species = species;
        }

        private void ShowHelpDialog()
        {
            // Takes the first help level of each alert on the selected row that has any, without
            // duplicates. Exactly one result opens that page directly; none or several go to the
            // selection dialog, which then receives an empty or multi-item list.
            var helpUrls = SelectedSpectralData.AlertMetaDataList.ToWibAnalysisResults(ApplicationMajorType).Where(i => i.HelpLevels != null && i.HelpLevels.Count > 0).Select(i => i.HelpLevels.First()).Distinct().ToList();
            if (helpUrls.Count == 1)
            {
                try
                {
                    var helpString = helpUrls.First().Help;
                    helpString = $"file://127.0.0.1/{helpString.Substring(0, 1)}${helpString.Substring(2)}";
                    helpString = helpString.Replace("\\", "/");
                    DialogService.ShowWibHelpWebDialog(new DialogParameters { { "HelpUrl", helpString }, { "Title", Strings.WibHelpTitle }, { "From", "Alert" } });
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message);
                }
            }
            else
            {
                var parameters = new DialogParameters
                {
                    { "WibHelpLevels", helpUrls }
                };
                DialogService.ShowWibHelpSelectionDialog(parameters);
            }
        }

        private void ShowContaminationView()
        {
            var sampleName = SelectedSpectralData.SampleName;
            // The contamination view receives the selected row and the Disable callback, through
            // which it sets IsPageAvailable on this page.
            RegionManager.RequestNavigate("ContaminationRegion", "NucleicAcidAcclaroContaminantAnalysisView", nr => { }, new NavigationParameters { { "SampleName", sampleName }, { "SpectralData", SelectedSpectralData }, { "Callback", (Action<bool>)Disable } });
        }

        private void Disable(bool disabled)
        {
            // The flag passed in is stored as IsPageAvailable unchanged.
            IsPageAvailable = disabled;
        }

        private bool CanShowContaminationView()
        {
            return !RegionManager.Regions["ContaminationRegion"].Views.Any();
        }

        private void UpdateConcentrationValueBySelectedUnit(NucleicAcidUnit unit)
        {
            // Returns early on an empty list, so loading a unit before any data exists causes no
            // blob write.
            var spectralData = SpectralDataList.FirstOrDefault();
            if (spectralData == null)
            {
                return;
            }
            foreach (var item in SpectralDataList)
            {
                // Only sample rows carry a concentration unit; blank rows keep theirs.
                if (item.IsSample)
                {
                    item.ConcUnit = unit.UnitId;
                }
            }
            UpdateBlobData();
        }

        /// <summary>
        /// Flips the column's check state, saves the checked column names in the blob, and raises
        /// DynamicColumnSource so bindings re-read the collection.
        /// </summary>
        private void ToggleCheckProcess(DynamicColumn dynamicColumn)
        {
            if (dynamicColumn.IsChecked)
            {
                dynamicColumn.IsChecked = false;
            }
            else
            {
                dynamicColumn.IsChecked = true;
            }
            UpdateBlobData();
            RaisePropertyChanged(nameof(DynamicColumnSource));
        }

        private void SetToolTips(bool value)
        {
            if (value)
            {
                HeaderViewModel.MeasureSampleToolTip = Strings.ToolTipsMeasure;
                HeaderViewModel.MeasureBlankToolTip = Strings.ToolTipsBlank;
            }
            else
            {
                // With the default range the hint is formatted with 220 and 350; both the sample
                // and the blank tooltip get the same text.
                HeaderViewModel.MeasureSampleToolTip = string.Format(Strings.EnterWavelengthRange, WavelengthStart, WavelengthEnd);
                HeaderViewModel.MeasureBlankToolTip = string.Format(Strings.EnterWavelengthRange, WavelengthStart, WavelengthEnd);
            }
        }

        public override void UpdateExperimentWithMeasurementData(MeasurementTO measurementTo, bool isAfterBlank)
        {
            base.UpdateExperimentWithMeasurementData(measurementTo, isAfterBlank);
            // The table refresh runs through RunOnUI after the base class has processed the
            // measurement, and it uses the row selected at that time.
            Pegasus.Client.Core.Infrastructure.Extensions.RunOnUI(UpdateTableByMeasurementData);
        }

        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            var appHistoryProcessor = AppProcessor as NucleicAcidHistoryProcessor;
            // Columns start from the defaults for this application type; when the history
            // processor has a last sample with a stored column list, each column is checked only
            // if its name appears in that list. With any other processor type the cast gives null
            // and the defaults stay.
            DynamicColumnSource = new ObservableCollection<DynamicColumn>(DomainHelper.GetNucleicAcidDynamicColumns(ApplicationType).Select(i =>
            {
                if (appHistoryProcessor?.LastSampleSpectralData == null)
                {
                    return i;
                }
                if (appHistoryProcessor.LastSampleSpectralData.DynamicColumns == null)
                {
                    return i;
                }
                i.IsChecked = appHistoryProcessor.LastSampleSpectralData.DynamicColumns.Contains(i.ColumnName);
                return i;
            }));

            // Continues only if at least one measurement is a sample, and then reads the arguments
            // of the last one.
            if (measurementTos != null && !measurementTos.All(i => i.MeasurementType != "Sample"))
            {
                var lastTo = measurementTos.Last(i => i.MeasurementType == "Sample");
                var data = lastTo.Blob.DeserializeDictionaryFromBytes();
                if (!data.ContainsKey("WorkflowArgs"))
                {
                    return;
                }
                var workflowArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)data["WorkflowArgs"]);
                // The unit and the wavelength list are restored only when both keys are present;
                // if "NucleicAcidUnit" exists without "nucleicacidlist", the method returns before
                // setting the unit.
                if (workflowArgs != null && workflowArgs.ContainsKey("NucleicAcidUnit"))
                {
                    if (workflowArgs == null || !workflowArgs.ContainsKey("nucleicacidlist"))
                    {
                        return;
                    }

                    var naList = TypeSerializer.DeserializeFromString<List<int>>(workflowArgs["nucleicacidlist"]);
                    if (naList != null && naList.Count > 0)
                    {
                        // The wavelengths are rebuilt on the UI thread. Clearing does not report
                        // removed items, so the recalculation is triggered explicitly after the
                        // stored values are added.
                        Pegasus.Client.Core.Infrastructure.Extensions.RunOnUI(() =>
                        {
                            Wavelengths.Clear();
                            Wavelengths.AddRange(naList.Select(i => new WavelengthContainer { Hz = i }));
                            UpdateAbsorbanceByWavelength();
                        });
                    }

                    // The stored unit is parsed as an enum; if parsing fails the current unit
                    // stays. Setting it goes through the SelectedUnit setter, which can write the
                    // blob again.
                    if (Enum.TryParse(workflowArgs["NucleicAcidUnit"], out NucleicAcidUnitsEnum naUnitId))
                    {
                        SelectedUnit = DomainHelper.GetNucleicAcidUnitById(naUnitId);
                    }
                }
            }
        }

        private void UpdateTableByMeasurementData()
        {
            if (SelectedSpectralData == null)
            {
                return;
            }
            // Only the selected row takes the current unit and species, but the following call
            // recalculates absorbances for every sample row.
            SelectedSpectralData.ConcUnit = SelectedUnit.UnitId;
            SelectedSpectralData.Species = Species;
            UpdateAbsorbanceByWavelength();
        }

        public void UpdateBlobData()
        {
            // Null when no columns are loaded yet; it is then stored as a serialized null and
            // compared as an empty list.
            var dynamicColumns = DynamicColumnSource?.Where(i => i.IsChecked).Select(i => i.ColumnName).ToList();
            var measurementTos = AppProcessor.MeasurementTOs;
            if (measurementTos == null || measurementTos.All(m => m.MeasurementType != "Sample"))
            {
                return;
            }
            // Only the last sample measurement's blob is changed; earlier samples keep their
            // stored arguments.
            var measureTO = measurementTos.Last(m => m.MeasurementType == "Sample");

            var measDataDict = measureTO.Blob.DeserializeDictionaryFromBytes();

            if (!measDataDict.ContainsKey("WorkflowArgs"))
            {
                return;
            }

            var workflowArgs = (string)measDataDict["WorkflowArgs"];
            var argsDictionary = TypeSerializer.DeserializeFromString<Dictionary<string, string>>(workflowArgs);
            if (argsDictionary == null)
            {
                return;
            }

            var isArgsChanged = false;
            if (argsDictionary.ContainsKey("DynamicColumns"))
            {
                // The stored column list is compared in order, so the same columns in a different
                // order count as a change and are rewritten; a null list compares as empty.
                if (!(TypeSerializer.DeserializeFromString<string[]>(argsDictionary["DynamicColumns"]) ?? new string[0]).SequenceEqual(dynamicColumns ?? new List<string>()))
                {
                    argsDictionary["DynamicColumns"] = TypeSerializer.SerializeToString(dynamicColumns);
                    isArgsChanged = true;
                }
            }
            else
            {
                argsDictionary.Add("DynamicColumns", TypeSerializer.SerializeToString(dynamicColumns));
                isArgsChanged = true;
            }

            // Wavelengths are stored as whole numbers, so 260.7 is saved as 260. The list is
            // compared in order, e.g. stored [260,280] against current [260,280,230] counts as a
            // change and is replaced.
            var naList = WavelengthValues.Select(i => (int)i).ToList();
            if (argsDictionary.ContainsKey("nucleicacidlist"))
            {
                if (!TypeSerializer.DeserializeFromString<int[]>(argsDictionary["nucleicacidlist"]).SequenceEqual(naList))
                {
                    argsDictionary["nucleicacidlist"] = TypeSerializer.SerializeToString(naList);
                    isArgsChanged = true;
                }
            }
            else
            {
                argsDictionary.Add("nucleicacidlist", TypeSerializer.SerializeToString(naList));
                isArgsChanged = true;
            }

            if (argsDictionary.ContainsKey("NucleicAcidUnit"))
            {
                // A stored unit that fails to parse is left as it is and does not count as a
                // change; a parsed unit that differs is replaced by name.
                if (Enum.TryParse(argsDictionary["NucleicAcidUnit"], out NucleicAcidUnitsEnum naUnitIdEnum) && naUnitIdEnum != SelectedUnit.UnitId)
                {
                    argsDictionary["NucleicAcidUnit"] = SelectedUnit.UnitId.ToString();
                    isArgsChanged = true;
                }
            }
            else
            {
                argsDictionary["NucleicAcidUnit"] = SelectedUnit.UnitId.ToString();
                isArgsChanged = true;
            }

            // When none of the three arguments differ, neither the cached blob nor the data engine
            // is written.
            if (!isArgsChanged)
            {
                return;
            }

            workflowArgs = TypeSerializer.SerializeToString(argsDictionary);
            measDataDict["WorkflowArgs"] = workflowArgs;
            // The cached measurement's blob is replaced as well, so a later call compares against
            // the values just saved.
            measureTO.Blob = measDataDict.SerializeToBytes();

            DataEngineClient.UpdateMeasurementBlobData(measureTO.Id, measDataDict);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            var navigationParameters = navigationContext.Parameters;
            if (!navigationParameters.ContainsKey("ApplicationTypeName"))
            {
                // Every visit must name the application type; without it navigation fails before
                // any state changes.
                throw new Exception("The application type name is expected.");
            }
            ApplicationType = navigationParameters.GetValue<string>("ApplicationTypeName");
            // Contaminant detection is offered only for "dsDNA" and "RNA".
            HasContaminantDetection = ApplicationType == "dsDNA" || ApplicationType == "RNA";
            // Validity stays false from construction or ResetWhenExit until after base navigation, so
            // the processor loads the stored baseline settings.
            base.OnNavigatedTo(navigationContext);
            IsSpeciesGridSelectionVisible = false;
            // Clearing through the setter also resets every row's species before the selection
            // panel is configured.
            Species = string.Empty;
            if (ApplicationType == "dsDNA")
            {
                // Each type gets the title for the other nucleic acid as contaminant, and the
                // selection panel is hidden when the page was opened from history.
                SpeciesSelectionTitle = Strings.RNAContaminantDetection;
                IsSpeciesSelectionVisible = !IsFromHistory;
            }
            else if (ApplicationType == "RNA")
            {
                SpeciesSelectionTitle = Strings.DNAContaminantDetection;
                IsSpeciesSelectionVisible = !IsFromHistory;
            }
            else
            {
                SpeciesSelectionTitle = string.Empty;
                IsSpeciesSelectionVisible = false;
            }

            // Validity is recomputed from whatever wavelength base navigation left, which also
            // refreshes the header commands and tooltips.
            IsBaselineWavelengthValid = ((double)BaselineCorrectionWavelength).IsValidNucleicAcidBaseline();
            Species = string.Empty;
            IsSpeciesGridSelectionVisible = false;
        }

        public override void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Leaving the page is always allowed without a prompt.
            continuationCallback(true);
        }

        protected override void ResetWhenExit()
        {
            // This setter first computes validity for 340; the next line then forces it to false.
            BaselineCorrectionWavelength = 340f;
            IsBaselineWavelengthValid = false;
            IsSpeciesSelectionVisible = false;
            OligoSetup = new OligoSetup();
        }

        private void OnWavelengthCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each new entry is subscribed so that later edits to it recalculate absorbances;
            // adding an entry does not recalculate on its own, because a new entry carries no
            // value yet.
            if (e.NewItems != null)
            {
                foreach (WavelengthContainer item in e.NewItems)
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }

            // Removal unsubscribes the entries and recalculates. A Reset, such as Clear, supplies
            // neither list, so nothing is unsubscribed or recalculated here.
            if (e.OldItems != null)
            {
                foreach (WavelengthContainer item in e.OldItems)
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
                UpdateAbsorbanceByWavelength();
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAbsorbanceByWavelength();
        }

        protected virtual bool IsValidWaveLength(double value)
        {
            // By default, entries are judged by the same range check as the baseline wavelength;
            // UpdateAbsorbanceByWavelength applies it to each entry's TbValue.
            return value.IsValidNucleicAcidBaseline();
        }

        public void UpdateAbsorbanceByWavelength()
        {
            // Validity and the value list come from the collection helpers for this major type;
            // only a valid list goes on to update the blob below.
            IsWavelengthValid = Wavelengths.IsValidWavelengths(ApplicationMajorType);
            WavelengthValues = Wavelengths.ToValueList(ApplicationMajorType);

            foreach (var spectralData in SpectralDataList)
            {
                if (spectralData.IsSample)
                {
                    // Each sample's absorbance list is rebuilt with one slot per wavelength entry
                    // in the same order, so slot n belongs to entry n; entries that are empty or
                    // out of range get null.
                    spectralData.NucleicAcidAbsorbances.Clear();
                    foreach (var wavelength in Wavelengths)
                    {
                        if (wavelength.Hz != null && wavelength.TbValue != null && IsValidWaveLength(wavelength.TbValue.Value))
                        {
                            double absorbance = 0;
                            // The absorbance is read from the row's data vector at the entry's Hz
                            // and rounded to three decimals, e.g. 0.12345 becomes 0.123.
                            VectorTools.ExtractElement(spectralData.DataVector, wavelength.Hz.Value, ref absorbance);
                            spectralData.NucleicAcidAbsorbances.Add(Math.Round(absorbance, 3));
                        }
                        else
                        {
                            spectralData.NucleicAcidAbsorbances.Add(null);
                        }
                    }
                }
            }
            if (IsWavelengthValid)
            {
                UpdateBlobData();
            }
            // Rows are changed in place, so SpectralDataList is raised to make the grid read them
            // again.
            RaisePropertyChanged(nameof(SpectralDataList));
        }

        private void AddNewWavelength()
        {
            // Focus moves to the new entry because every existing entry loses IsFocus.
            if (Wavelengths.Count > 0)
            {
                foreach (var wavelength in Wavelengths)
                {
                    wavelength.IsFocus = false;
                }
            }
            Wavelengths.Add(new WavelengthContainer { IsFocus = true });
            WavelengthValues = Wavelengths.ToValueList(ApplicationMajorType);
            // The command is re-queried so the entry limit in CanAddNewWavelength applies right
            // after this add.
            AddNewWavelengthCommand.RaiseCanExecuteChanged();
        }

        private bool CanAddNewWavelength()
        {
            // Allows at most 40 entries (39 entries leave it enabled, 40 disable it) and no
            // additions once a blank or sample has been measured; a null collection also disables
            // it, since the null count does not compare as less than 40.
            return Wavelengths?.Count < 40 && InstrumentMeasureStatus != InstrumentMeasureStatus.BlankMeasured && InstrumentMeasureStatus != InstrumentMeasureStatus.SampleMeasured;
        }

        private void DeleteWavelength(WavelengthContainer wavelength)
        {
            // Removal raises OldItems, so the handler has already unsubscribed the entry and
            // recalculated absorbances before the list is refreshed here; removing an entry that
            // is not in the collection raises nothing.
            Wavelengths.Remove(wavelength);
            WavelengthValues = Wavelengths.ToValueList(ApplicationMajorType);
            AddNewWavelengthCommand.RaiseCanExecuteChanged();
        }

        public void ResetWavelengths()
        {
            if (Wavelengths?.Count == 0)
            {
                return;
            }
            // Entries and their count are kept; only each Hz is cleared before the value list is
            // rebuilt.
            foreach (var wavelength in Wavelengths)
            {
                wavelength.Hz = null;
            }
            WavelengthValues = Wavelengths.ToValueList(ApplicationMajorType);
        }

        public void InitWavelengths()
        {
            Wavelengths = new ObservableCollection<WavelengthContainer>();
            // Subscribing before the first Add means the initial entry also gets its
            // property-change handler.
            Wavelengths.CollectionChanged += OnWavelengthCollectionChanged;
            AddNewWavelengthCommand = new DelegateCommand(AddNewWavelength, CanAddNewWavelength);
            DeleteWavelengthCommand = new DelegateCommand<WavelengthContainer>(DeleteWavelength);
            Wavelengths.Add(new WavelengthContainer { IsFocus = true });
        }
    }
}
