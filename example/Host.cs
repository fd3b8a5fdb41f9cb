using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Report;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.StandIns;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Example
{
    /// <summary>
    /// The host's part, as the program's shell does it: the container with the services and the
    /// stand-ins for the engines, ServiceLocator, the stored settings, a report template for each
    /// application, and this module's dialogs. Dialog views are WPF, so each dialog is registered
    /// with its view model alone.
    /// </summary>
    public class Host
    {
        public static readonly string[] ReportNames = { "dsDNA", "ssDNA", "RNA", "CustomNucleic", "oDNA", "oRNA", "MicroArray" };

        public Host(string settingsFolder, ILoggerFactory loggerFactory)
        {
            ConfigurationData.Folder = settingsFolder;
            ConfigurationData.Load();
            GlobalSettings.Load();
            Events = new EventAggregator();
            MeasureEngine = new MeasureEngineClient(Events);
            DataEngine = new DataEngineClient(Events);
            Container.RegisterInstance<IEventAggregator>(Events)
                .RegisterInstance(loggerFactory)
                .RegisterInstance<IMeasureEngineClient>(MeasureEngine)
                .RegisterInstance<IDataEngineClient>(DataEngine)
                .RegisterInstance<ISignatureEngineClient>(new SignatureEngineClient())
                .RegisterSingleton<IDispatcherService, DispatcherService>()
                .RegisterSingleton<IRegionManager, RegionManager>()
                .RegisterSingleton<IDialogService, DialogService>()
                .RegisterDialog<object, OligoDnaCalculatorViewModel>("OligoDnaCalculatorView")
                .RegisterDialog<object, OligoRnaCalculatorViewModel>("OligoRnaCalculatorView")
                .RegisterDialog<object, CustomFactorSetupViewModel>("CustomFactorSetupView")
                .RegisterDialog<object, MicroArraySetupViewModel>("MicroArraySetupView")
                .RegisterDialog<object, WibHelpWebViewModel>("WibHelpWebView")
                .RegisterDialog<object, WibHelpSelectionViewModel>("WibHelpSelectionView");
            foreach (var name in ReportNames)
            {
                Container.RegisterInstance<IReportTemplate>(new TextReportTemplate(Path.Combine(settingsFolder, "reports"), loggerFactory.CreateLogger("Report")), name);
            }

            ServiceLocator.SetLocatorProvider(() => Container);
        }

        public Container Container { get; } = new Container();

        public IEventAggregator Events { get; }

        public MeasureEngineClient MeasureEngine { get; }

        public DataEngineClient DataEngine { get; }

        /// <summary>
        /// Opens the measure screen of an application type, as the shell's navigation does.
        /// </summary>
        public NucleicAcidMeasureViewModel Open(string applicationType)
        {
            var viewModel = (NucleicAcidMeasureViewModel)Container.Resolve(applicationType == "Microarray" ? typeof(MicroArrayMeasureViewModel) : typeof(NucleicAcidMeasureViewModel));
            viewModel.OnNavigatedTo(new NavigationContext(new NavigationParameters { { "ApplicationTypeName", applicationType } }));
            return viewModel;
        }

        /// <summary>
        /// Leaves the screen and opens it again on its stored measurements, as the program's history
        /// screen does.
        /// </summary>
        public void Review(NucleicAcidMeasureViewModel viewModel)
        {
            var measurements = viewModel.AppProcessor.MeasurementTOs.ToList();
            viewModel.OnNavigatedFrom(new NavigationContext(null));
            viewModel.OnNavigatedTo(new NavigationContext(new NavigationParameters { { "ApplicationTypeName", viewModel.ApplicationType }, { "MeasurementTOs", measurements } }));
        }
    }
}
