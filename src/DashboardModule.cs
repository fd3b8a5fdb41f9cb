/*
 * Registers the nucleic acid module's screens with the Prism container. Three view and view-model
 * pairs are registered for region navigation and six for the dialog service. OnInitialized is
 * empty, so all of the module's setup happens in RegisterTypes.
 */
using Pegasus.Client.Core.CommonUI.Dialogs;
using Prism.Ioc;
using Prism.Modularity;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class DashboardModule : IModule
    {

        /// <summary>
        /// Left empty because the module needs no work once its types are registered.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register for dependency injection
            containerRegistry.RegisterForNavigation<NucleicAcidMeasureView, NucleicAcidMeasureViewModel>();
            // Each navigation pair is resolved by its view name when a region navigates to it, and
            // the view model is built with it.
            containerRegistry.RegisterForNavigation<MicroArrayMeasureView, MicroArrayMeasureViewModel>();
            containerRegistry.RegisterForNavigation<NucleicAcidAcclaroContaminantAnalysisView, NucleicAcidAcclaroContaminantAnalysisViewModel>();

            // Dialogs are found by the name of their view.
            containerRegistry.RegisterDialog<MicroArraySetupView, MicroArraySetupViewModel>();
            containerRegistry.RegisterDialog<OligoDnaCalculatorView, OligoDnaCalculatorViewModel>();
            containerRegistry.RegisterDialog<OligoRnaCalculatorView, OligoRnaCalculatorViewModel>();
            containerRegistry.RegisterDialog<CustomFactorSetupView, CustomFactorSetupViewModel>();
            containerRegistry.RegisterDialog<WibHelpWebView, WibHelpWebViewModel>();
            containerRegistry.RegisterDialog<WibHelpSelectionView, WibHelpSelectionViewModel>();
        }
    }
}
