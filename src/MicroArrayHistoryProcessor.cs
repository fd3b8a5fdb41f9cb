/*
 * Builds the spectral data shown for past microarray measurements. Each stored measurement
 * transfer object is converted to microarray spectral data, then run through the nucleic-acid
 * deconvolution step before the list is returned from this override of the base history
 * processor's hook.
 */
namespace Pegasus.Client.Modules.NucleicAcid;

using CommonServiceLocator;
using Core.Domain.DataExtraction;
using Core.ViewObjects;
using Core.Messaging;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;

public class MicroArrayHistoryProcessor : NucleicAcidHistoryProcessor
{
    /// <summary>
    /// Resolves all six dependencies from the global service locator and forwards them to the
    /// injecting constructor, so the locator must be set up before this runs.
    /// </summary>
    public MicroArrayHistoryProcessor() : this(
        ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
        ServiceLocator.Current.GetInstance<IRegionManager>(),
        ServiceLocator.Current.GetInstance<IEventAggregator>(),
        ServiceLocator.Current.GetInstance<IDialogService>(),
        ServiceLocator.Current.GetInstance<IDataEngineClient>(),
        ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
    {
    }

    public MicroArrayHistoryProcessor(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
        IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
        ISignatureEngineClient signatureEngineClient) : base(
        measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
    {
    }

    protected override List<NucleicAcidSpectralData> GetSpectralDataList()
    {
        // An empty MeasurementTOs gives an empty list, and the loop below then does nothing.
        var spectralDataList = MeasurementTOs.Select(m => m.ToMicroArraySpectralData()).ToList();
        foreach (var spectralData in spectralDataList)
        {
            // Any result of this call is discarded, so its effect must land on the item itself,
            // and the returned list holds the same objects.
            spectralData.ExtractNucleicAcidWibDeconvolution();
        }

        return spectralDataList;
    }
}
