/*
 * Drives the microarray measure screen by moving settings between the concrete view model, the
 * setup dialog, the stored configuration and the measure engine. Opening setup copies the view
 * model's values into dialog parameters, and the dialog's result is written back through
 * SetConfigureValue on the UI thread. SaveExperimentSetup stores the analysis-correction choice in
 * the configuration, and OnNavigatedTo reads it back when the current wavelength is invalid;
 * OnNavigatedTo also loads the ordered dynamic columns. The blank and sample commands build
 * MicroArraySettings from the view model, header and configuration and start the measurement.
 * CleanUp puts the view model back to its defaults.
 */
namespace Pegasus.Client.Modules.NucleicAcid;

using AppBase;
using CommonServiceLocator;
using Core.CommonUI.Dialogs;
using Core.Domain;
using Core.Domain.DataExtraction;
using Core.Infrastructure;
using Core.ViewObjects;
using Core.Messaging;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Core.Resources.Localization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class MicroarrayMeasureProcessor : NucleicAcidMeasureProcessor<MicroArrayMeasureViewModel>
{
    /// <summary>
    /// Resolves the six dependencies from the global service locator; the locator must be
    /// configured before this constructor runs.
    /// </summary>
    public MicroarrayMeasureProcessor() : this(
        ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
        ServiceLocator.Current.GetInstance<IRegionManager>(),
        ServiceLocator.Current.GetInstance<IEventAggregator>(),
        ServiceLocator.Current.GetInstance<IDialogService>(),
        ServiceLocator.Current.GetInstance<IDataEngineClient>(),
        ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
    {
    }

    public MicroarrayMeasureProcessor(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
        IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
        ISignatureEngineClient signatureEngineClient) : base(
        measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
    {
    }

    public override void ShowSetupDialog()
    {
        // IsSetupCompleted is false while the setup view is being opened and becomes true when
        // ShowMicroArraySetupView returns, whatever the dialog's result was.
        IsSetupCompleted = false;
        this.ShowMicroArraySetupView();
        IsSetupCompleted = true;
    }

    public override void SaveExperimentSetup()
    {
        // The wavelength is checked even when correction is unchecked, so an invalid wavelength
        // blocks saving the correction flag too.
        if (!ConcreteViewModel.IsAnalysisWavelengthValid)
        {
            return;
        }

        ConfigurationData.AnalysisCorrection = ConcreteViewModel.IsAnalysisCorrectionChecked;
        ConfigurationData.AnalysisWavelength = ConcreteViewModel.AnalysisCorrectionWavelength;
        // Persisting here is what lets OnNavigatedTo restore these two values on a later visit.
        ConfigurationData.SaveToDatabase();
    }

    private void ShowMicroArraySetupView()
    {
        // These keys must match the ones the dialog returns and SetConfigureValue reads back:
        // nameof(MicroArrayType) yields "MicroArrayType", and "AnalysisCorrection" is written as a
        // literal. SelectedUnit is not passed to the dialog.
        var parameters = new DialogParameters()
        {
            { nameof(MicroArrayType), ConcreteViewModel.SelectedMicroArrayType },
            { "AnalysisCorrection", ConcreteViewModel.IsAnalysisCorrectionChecked },
            {
                nameof(ConcreteViewModel.AnalysisCorrectionWavelength),
                ConcreteViewModel.AnalysisCorrectionWavelength
            },
            { nameof(ConcreteViewModel.SelectedDye1), ConcreteViewModel.SelectedDye1 },
            { nameof(ConcreteViewModel.SelectedDye2), ConcreteViewModel.SelectedDye2 },
            { nameof(ConcreteViewModel.DyeUnit1), ConcreteViewModel.DyeUnit1 },
            { nameof(ConcreteViewModel.DyeUnit2), ConcreteViewModel.DyeUnit2 },
            { nameof(ConcreteViewModel.Factor), ConcreteViewModel.Factor },
            { nameof(ConcreteViewModel.Sequence), ConcreteViewModel.Sequence }
        };

        // The dialog's result reaches the view model only through this callback.
        DialogService.ShowMicroArraySetupDialog(parameters, result => this.SetConfigureValue(result));
    }

    public override bool SendBlankMeasureCommand()
    {
        // Outside overlay mode, the selected rows are cleared and the chart is repopulated, so
        // earlier spectra disappear before the blank. In overlay mode, the chart is left as it is.
        if (!ViewModel.ChartViewModel.IsOverlayMode)
        {
            ViewModel.ChartViewModel.SelectedSpectralRowIds.Clear();
            ViewModel.ChartViewModel.PopulateSeries();
        }

        Logger.LogDebug($"{ViewModel.ApplicationType} blank command was sent");
        // The blank needs only path length, beam path, application name and sample type.
        // SelectedMicroArrayType must be set, because its Name is read here.
        MicroArraySettings microArraySettings = new()
        {
            CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
            BeamPath = HeaderViewModel.Location,
            SearchableAppName = ConcreteViewModel.ApplicationType,
            SampleType = ConcreteViewModel.SelectedMicroArrayType.Name
        };

        MeasureEngineClient.StartMicroArrayBlankMeasurement(microArraySettings);
        // The command is handed to the engine without waiting, so the result is always true.
        return true;
    }

    public override bool CanMeasureSampleExecute()
    {
        // Sample measurement needs both the base conditions and a usable analysis wavelength.
        return base.CanMeasureSampleExecute() && this.IsAnalysisAndAnalyticalWavelengthValid();
    }

    /// <summary>
    /// Fails only when correction is checked and the wavelength is invalid. For example, unchecked
    /// correction with an invalid wavelength still passes.
    /// </summary>
    private bool IsAnalysisAndAnalyticalWavelengthValid()
    {
        if (ConcreteViewModel.IsAnalysisCorrectionChecked && !ConcreteViewModel.IsAnalysisWavelengthValid)
        {
            return false;
        }

        return true;
    }

    public override bool SendSampleMeasureCommand()
    {
        // Only the names of checked dynamic columns are sent, in the order of DynamicColumnSource.
        // ExtCoeff and UnitId are sent as strings. SelectedMicroArrayType, SelectedUnit,
        // SelectedDye1 and SelectedDye2 must all be set, since their members are read.
        MicroArraySettings microArraySettings = new()
        {
            IsAnalysisCorrectionChecked = ConcreteViewModel.IsAnalysisCorrectionChecked,
            AnalysisCorrectionWavelength = ConcreteViewModel.AnalysisCorrectionWavelength,
            BeamPath = HeaderViewModel.Location,
            CuvettePathLength = (int)ConfigurationData.PathlengthChoice,
            DynamicColumns = ConcreteViewModel.DynamicColumnSource
                .Where(i => i.IsChecked)
                .Select(i => i.ColumnName)
                .ToList(),
            SearchableAppName = ConcreteViewModel.ApplicationType,
            SampleType = ConcreteViewModel.SelectedMicroArrayType.Name,
            ExtCoef = ConcreteViewModel.SelectedMicroArrayType.ExtCoeff.ToString(),
            Factor = ConcreteViewModel.Factor,
            NucleicAcidUnit = ConcreteViewModel.SelectedUnit.UnitId.ToString(),
            OligoSequence = ConcreteViewModel.Sequence,
            Dye1 = new DataStorage.Schema.DyeInfo
            {
                DyeId = ConcreteViewModel.SelectedDye1.Id,
                Name = ConcreteViewModel.SelectedDye1.Name,
                Locked = ConcreteViewModel.SelectedDye1.IsLocked,
                Unit = ConcreteViewModel.DyeUnit1,
                Coefficient = ConcreteViewModel.SelectedDye1.Coefficient,
                Wavelength = ConcreteViewModel.SelectedDye1.WaveLength,
                Correction260 = ConcreteViewModel.SelectedDye1.Correction260,
                Correction280 = ConcreteViewModel.SelectedDye1.Correction280
            },
            Dye2 = new DataStorage.Schema.DyeInfo
            {
                DyeId = ConcreteViewModel.SelectedDye2.Id,
                Name = ConcreteViewModel.SelectedDye2.Name,
                Locked = ConcreteViewModel.SelectedDye2.IsLocked,
                Unit = ConcreteViewModel.DyeUnit2,
                Coefficient = ConcreteViewModel.SelectedDye2.Coefficient,
                Wavelength = ConcreteViewModel.SelectedDye2.WaveLength,
                Correction260 = ConcreteViewModel.SelectedDye2.Correction260,
                Correction280 = ConcreteViewModel.SelectedDye2.Correction280
            }
        };

        // The sample is named from the header's NextSampleName.
        MeasureEngineClient.StartMicroArraySampleMeasurement(HeaderViewModel.NextSampleName, microArraySettings);
        return true;
    }

    protected override List<NucleicAcidSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
    {
        // A live measurement yields one spectrum. Unlike the history path, no deconvolution step
        // is applied here.
        return new List<NucleicAcidSpectralData> { measurementTo.ToMicroArraySpectralData() };
    }

    public override void CleanUp()
    {
        // Base cleanup runs first, then the microarray fields are reset: correction is checked at
        // 340, and everything else is null or zero.
        base.CleanUp();
        ConcreteViewModel.SelectedMicroArrayType = null;
        ConcreteViewModel.IsAnalysisCorrectionChecked = true;
        // If the view model counts 340 as valid, the next OnNavigatedTo keeps this default instead
        // of loading the saved configuration.
        ConcreteViewModel.AnalysisCorrectionWavelength = 340.0f;
        ConcreteViewModel.SelectedDye1 = null;
        ConcreteViewModel.SelectedDye2 = null;
        ConcreteViewModel.DyeUnit1 = null;
        ConcreteViewModel.DyeUnit2 = null;
        ConcreteViewModel.Factor = 0.0f;
        ConcreteViewModel.Sequence = null;
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);
        HeaderViewModel.ExperimentName = Strings.AppMicroArray;
        HeaderViewModel.IsSetupVisible = true;
        HeaderViewModel.SetupToolTip = Strings.HeaderMicroArrayToolTip;
        // Saved configuration values replace the current ones only when the current wavelength is
        // invalid, so a valid unsaved choice survives navigation.
        if (!ConcreteViewModel.IsAnalysisWavelengthValid)
        {
            ConcreteViewModel.IsAnalysisCorrectionChecked = ConfigurationData.AnalysisCorrection;
            ConcreteViewModel.AnalysisCorrectionWavelength = ConfigurationData.AnalysisWavelength;
        }

        var columns = DomainHelper.GetMicroArrayDynamicColumns(ViewModel.ApplicationType);
        // A null result leaves the existing DynamicColumnSource in place.
        if (columns != null)
        {
            // Columns are sorted by Order, ascending. OrderBy is stable, so columns with equal
            // Order keep their original order.
            var orderedColumns = columns.OrderBy(i => i.Order).ToList();
            ConcreteViewModel.DynamicColumnSource = new ObservableCollection<DynamicColumn>(orderedColumns);
        }
    }

    private void SetConfigureValue(Prism.Services.Dialogs.IDialogResult result)
    {
        // All writes to the view model from the dialog result go through RunOnUI. A key missing
        // from the result leaves that field unchanged.
        Extensions.RunOnUI(() =>
        {
            if (result.Parameters.TryGetValue<MicroArrayType>("MicroArrayType", out var type))
                ConcreteViewModel.SelectedMicroArrayType = type;
            // Factor is read as a double and narrowed to float.
            if (result.Parameters.TryGetValue<double>("Factor", out var factor))
                ConcreteViewModel.Factor = (float)factor;
            if (result.Parameters.TryGetValue<bool>("AnalysisCorrection", out var correction))
                ConcreteViewModel.IsAnalysisCorrectionChecked = correction;
            // The dialog returns the wavelength as the text of its box.
            if (result.Parameters.TryGetValue<string>("AnalysisCorrectionWavelength", out var wl)
                && float.TryParse(wl, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var wavelength))
                ConcreteViewModel.AnalysisCorrectionWavelength = wavelength;
            // The wavelength arrives as text and is parsed with the invariant culture. For
            // example, "340.5" becomes 340.5f, while "340,5" fails to parse and leaves the
            // wavelength unchanged.
            if (result.Parameters.TryGetValue<Dye>("SelectedDye1", out var dye1))
                ConcreteViewModel.SelectedDye1 = dye1;
            if (result.Parameters.TryGetValue<Dye>("SelectedDye2", out var dye2))
                ConcreteViewModel.SelectedDye2 = dye2;
            if (result.Parameters.TryGetValue<string>("DyeUnit1", out var unit1))
                ConcreteViewModel.DyeUnit1 = unit1;
            if (result.Parameters.TryGetValue<string>("DyeUnit2", out var unit2))
                ConcreteViewModel.DyeUnit2 = unit2;
            if (result.Parameters.TryGetValue<string>("Sequence", out var sequence))
                ConcreteViewModel.Sequence = sequence;
        });
    }
}
