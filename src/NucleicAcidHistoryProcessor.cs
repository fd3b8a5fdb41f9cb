/*
 * Provides the nucleic-acid behaviour for a history view on top of AppHistoryProcessorBase. Stored
 * measurement transfer objects become spectral data, with deconvolution values extracted. Cleanup
 * resets the view model's wavelengths. Non-blank measurements go to a report template chosen by
 * application type. MeasurementTOs, ConcreteViewModel and Logger come from the base class, and
 * these overrides only read or reset them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Report;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Common.Constants;
using NanoDropOne.Clients.Core.Interfaces;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class NucleicAcidHistoryProcessor : AppHistoryProcessorBase<NucleicAcidSpectralData, NucleicAcidMeasureViewModel>
    {
        /// <summary>
        /// The parameterless constructor resolves each dependency from the global service locator
        /// and forwards them to the explicit constructor, so the locator must be configured before
        /// this runs.
        /// </summary>
        public NucleicAcidHistoryProcessor() :
            this(ServiceLocator.Current.GetInstance<IMeasureEngineClient>(), ServiceLocator.Current.GetInstance<IRegionManager>(),
                 ServiceLocator.Current.GetInstance<IEventAggregator>(), ServiceLocator.Current.GetInstance<IDialogService>(), ServiceLocator.Current.GetInstance<IDataEngineClient>(), ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }
       
        public NucleicAcidHistoryProcessor(IMeasureEngineClient measureEngineClient, IRegionManager regionManager, IEventAggregator eventAggregator,
            IDialogService dialogService, IDataEngineClient dataEngineClient, ISignatureEngineClient signatureEngineClient) :
            base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        protected override List<NucleicAcidSpectralData> GetSpectralDataList()
        {
            // Makes one spectral data item per measurement, in the same order as MeasurementTOs;
            // an empty MeasurementTOs gives an empty list.
            List<NucleicAcidSpectralData> spectralDataList = MeasurementTOs.Select(m => m.ToNucleicAcidSpectralData()).ToList();

            foreach (var spectralData in spectralDataList)
            {
                // Deconvolution values are extracted in place on each item before the list is
                // returned.
                spectralData.ExtractNucleicAcidWibDeconvolution();
            }

            return spectralDataList;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // The wavelength list is reset only after the base cleanup has run.
            ConcreteViewModel.ResetWavelengths();
        }

        public override void PrintData()
        {
            // Blank measurements are excluded from the report; if only blanks exist, nothing is
            // printed.
            var captureTOs = MeasurementTOs.Where(i => i.MeasurementType != "Blank").ToList();
            if (captureTOs.Count > 0)
            {
                try
                {
                    // The first non-blank measurement decides the template for all of them: any
                    // AppType containing "MicroArray" maps to the single "MicroArray" key,
                    // otherwise its searchable app type is the key.
                    var appType = captureTOs.First().AppType.Contains("MicroArray")
                        ? "MicroArray"
                        : captureTOs.First().AppTypeSearchable;

                    var reportTemplate = ServiceLocator.Current.GetInstance<IReportTemplate>(appType);

                    // Wavelengths are cast to int, dropping any fractional part, before being
                    // passed to the template.
                    reportTemplate.SetAbsorbanceWavelengths(ConcreteViewModel.WavelengthValues.Select(i => (int)i).ToList());
                    reportTemplate.ViewReportTemplate(captureTOs);
                }
                catch (Exception e)
                {
                    // Any failure while resolving or showing the report is logged by message only
                    // and not rethrown.
                    Logger.LogError(e.Message);
                }

            }
        }
    }
}
