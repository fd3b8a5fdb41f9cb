/*
 * View model for the microarray nucleic-acid measurement screen, built on
 * NucleicAcidMeasureViewModel. An analysis correction wavelength (default 340) is checked on every
 * change, and its validity re-queries the header's Blank and Measure commands and switches their
 * tooltips. History measurements restore the dynamic table columns, the wavelength list and the
 * concentration unit. After each measurement, the selected unit is written onto the selected
 * spectral data on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataVectorOperations;
using Pegasus.Client.Core.Domain;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using NServiceKit.Text;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;
using DelegateCommand = Prism.Commands.DelegateCommand;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class MicroArrayMeasureViewModel : NucleicAcidMeasureViewModel
    {
        private bool _isAnalysisWavelengthValid;

        public bool IsAnalysisWavelengthValid
        {
            get { return _isAnalysisWavelengthValid; }
            set
            {
                // SetProperty's result is ignored, so the header commands re-query CanExecute and
                // the tooltips are reset on every assignment, even when the value has not changed.
                SetProperty(ref _isAnalysisWavelengthValid, value);
                RaisePropertyChanged();
                HeaderViewModel.BlankCommand?.RaiseCanExecuteChanged();
                HeaderViewModel.MeasureCommand?.RaiseCanExecuteChanged();
                SetToolTips(value);
            }
        }

        /// <summary>
        /// 340 is also the value restored when correction is unchecked with an invalid entry, and
        /// when the screen is exited.
        /// </summary>
        private float _AnalysisCorrectionWavelength = 340f;

        public float AnalysisCorrectionWavelength
        {
            get { return _AnalysisCorrectionWavelength; }
            set
            {
                // Validity is computed from the incoming value before it is stored, so the flag
                // already describes the new wavelength when this property's change notification
                // fires.
                IsAnalysisWavelengthValid = IsAnalysisValid(value);
                SetProperty(ref _AnalysisCorrectionWavelength, value);
            }
        }

        private bool _isAnalysisCorrectionChecked = true;

        public bool IsAnalysisCorrectionChecked
        {
            get { return _isAnalysisCorrectionChecked; }
            set
            {
                SetProperty(ref _isAnalysisCorrectionChecked, value);

                // Unchecking correction while the typed wavelength is invalid puts back 340, which
                // runs the setter above and re-evaluates validity.
                if (!value && !IsAnalysisWavelengthValid) AnalysisCorrectionWavelength = 340f;
            }
        }

        public MicroArrayType SelectedMicroArrayType { set; get; }

        public Dye SelectedDye1 { set; get; }

        public Dye SelectedDye2 { set; get; }

        public string DyeUnit1 { set; get; }

        public string DyeUnit2 { set; get; }

        public string Sequence { set; get; }

        /// <summary>
        /// Together with WavelengthEnd, this gives the range quoted in the invalid-wavelength
        /// tooltip, for example EnterWavelengthRange formatted with 220 and 850.
        /// </summary>
        public override int WavelengthStart { get; protected set; } = 220;

        public override int WavelengthEnd { get; protected set; } = 850;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="measureEngineClient"></param>
        /// <param name="regionManager"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="dialogService"></param>
        /// <param name="dataEngineClient"></param>
        public MicroArrayMeasureViewModel(IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient) :
            base(measureEngineClient,
                regionManager,
                eventAggregator,
                dialogService,
                dataEngineClient)
        {
            ApplicationMajorType = "MicroArray";
            // The two type names differ only in letter case; each is kept exactly as written.
            ApplicationType = "Microarray";
            SelectedUnit = DomainHelper.GetNucleicAcidUnitById(ConfigurationData.NucleicAcidUnit);
            ToggleCheckColumnCommand = new DelegateCommand<DynamicColumn>(ToggleCheckProcess);
        }


        /// <summary>
        /// Flips the column's checked state, stores it through UpdateBlobData, then tells the view
        /// to re-read the column collection. A null column throws.
        /// </summary>
        private void ToggleCheckProcess(DynamicColumn dynamicColumn)
        {
            if (dynamicColumn.IsChecked)
                dynamicColumn.IsChecked = false;
            else
                dynamicColumn.IsChecked = true;
            UpdateBlobData();
            RaisePropertyChanged(nameof(DynamicColumnSource));
        }

        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            // Null when the processor is of another type; in that case the columns keep their
            // default checked state.
            var appHistoryProcessor = AppProcessor as MicroArrayHistoryProcessor;

            // The columns follow the type of the first measurement, so without one nothing is
            // restored.
            if (measurementTos == null || measurementTos.Count == 0) return;
            // The column set comes from the first measurement's AppType. Each column is checked
            // only if the last sample's stored DynamicColumns contains its name.
            DynamicColumnSource = new ObservableCollection<DynamicColumn>(DomainHelper.GetMicroArrayDynamicColumns(measurementTos[0].AppType)
                .Select(i =>
                {
                    if (appHistoryProcessor?.LastSampleSpectralData == null) return i;
                    var columns = appHistoryProcessor.LastSampleSpectralData.DynamicColumns;
                    if (columns == null) return i;
                    i.IsChecked = columns.Contains(i.ColumnName);
                    return i;
                }));


            // At least one "Sample" measurement is needed; the workflow arguments are read from
            // the last one.
            if (measurementTos == null || measurementTos.All(i => i.MeasurementType != "Sample")) return;

            var workflowArgs = measurementTos.Last(i => i.MeasurementType == "Sample").Blob
                .DeserializeDictionaryFromBytes();

            if (!workflowArgs.ContainsKey("WorkflowArgs")) return;
            // The blob's "WorkflowArgs" entry is a string serialized by TypeSerializer into a
            // string-to-string dictionary.
            var dicArgs = TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)workflowArgs["WorkflowArgs"]);


            // Both the unit key and the wavelength list key must be present; if either is missing,
            // neither the wavelengths nor the unit are restored.
            if (dicArgs == null || !dicArgs.ContainsKey("NucleicAcidUnit")) return;

            if (dicArgs == null || !dicArgs.ContainsKey("nucleicacidlist")) return;

            var naList = TypeSerializer.DeserializeFromString<List<int>>(dicArgs["nucleicacidlist"]);
            if (naList != null && naList.Count > 0)
            {
                // Wavelengths is rebuilt on the UI thread. Each stored integer becomes a container
                // with only Hz set, and absorbance values are then recalculated.
                Core.Infrastructure.Extensions.RunOnUI(() =>
                {
                    Wavelengths.Clear();
                    Wavelengths.AddRange(naList.Select(i => new Core.ViewObjects.WavelengthContainer { Hz = i }));
                    UpdateAbsorbanceByWavelength();
                });
            }

            // If the unit string does not parse, the current SelectedUnit stays, although the
            // wavelength restore has already been queued.
            if (!Enum.TryParse(dicArgs["NucleicAcidUnit"], out NucleicAcidUnitsEnum nucleicAcidUnitsEnum)) return;

            SelectedUnit = DomainHelper.GetNucleicAcidUnitById(nucleicAcidUnitsEnum);
        }

        /// <summary>
        /// Uses the same microarray range check as IsValidWaveLength below.
        /// </summary>
        protected virtual bool IsAnalysisValid(double analysisCorrection)
        {
            return analysisCorrection.IsValidMicroArrayAnalysisCorrection();
        }

        protected override bool IsValidWaveLength(double wavelength)
        {
            return wavelength.IsValidMicroArrayAnalysisCorrection();
        }

        /// <summary>
        /// A valid wavelength shows the normal tooltips; an invalid one shows the allowed range on
        /// both buttons.
        /// </summary>
        private void SetToolTips(bool value)
        {
            if (value)
            {
                HeaderViewModel.MeasureSampleToolTip = Strings.ToolTipsMeasure;
                HeaderViewModel.MeasureBlankToolTip = Strings.ToolTipsBlank;
            }
            else
            {
                HeaderViewModel.MeasureSampleToolTip =
                    string.Format(Strings.EnterWavelengthRange, WavelengthStart, WavelengthEnd);
                HeaderViewModel.MeasureBlankToolTip =
                    string.Format(Strings.EnterWavelengthRange, WavelengthStart, WavelengthEnd);
            }
        }

        protected override void ResetWhenExit()
        {
            // Going through the property setter also recomputes validity, so the header is left
            // consistent with 340.
            AnalysisCorrectionWavelength = 340f;
        }

        public override void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Navigation away is always allowed, with no prompt.
            continuationCallback(true);
        }

        public override void UpdateExperimentWithMeasurementData(MeasurementTO measurementTo, bool isAfterBlank)
        {
            base.UpdateExperimentWithMeasurementData(measurementTo, isAfterBlank);
            // The table update needs SelectedUnit to be non-null; it does nothing when no spectral
            // data is selected.
            Core.Infrastructure.Extensions.RunOnUI(UpdateTableByMeasurementData);
        }

        private void UpdateTableByMeasurementData()
        {
            if (SelectedSpectralData == null)
            {
                return;
            }

            SelectedSpectralData.ConcUnit = SelectedUnit.UnitId;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Validity is recomputed before the base navigation logic runs, so the header commands
            // and tooltips match the current wavelength whenever the screen is shown.
            IsAnalysisWavelengthValid = IsAnalysisValid(AnalysisCorrectionWavelength);
            base.OnNavigatedTo(navigationContext);
        }
    }
}
