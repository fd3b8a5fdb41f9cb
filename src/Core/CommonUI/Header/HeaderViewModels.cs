using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Core.CommonUI.Header
{
    /// <summary>
    /// The header of a screen opened over another one: its title and the way back.
    /// </summary>
    public class HeaderTemplateViewModel : BindableBase
    {
        private string _subTitle;

        public HeaderTemplateViewModel(IRegionManager regionManager, ISecurityService securityService, IEventAggregator eventAggregator,
            IFileDialogService fileDialogService, IDispatcherService dispatcherService, IInstrumentConfigClient instrumentConfigClient)
        {
        }

        public DelegateCommand<string> GoBackCommand { get; set; }

        public string SubTitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }
    }

    /// <summary>
    /// The header of a measure screen: the experiment's name, the Blank, Measure, setup and print
    /// buttons with their tooltips, and the name the next sample gets.
    /// </summary>
    public class MeasureHeaderViewModel : BindableBase
    {
        private string _experimentName;
        private bool _isSetupVisible;
        private string _setupToolTip;
        private string _measureSampleToolTip;
        private string _measureBlankToolTip;
        private string _nextSampleName;
        private DelegateCommand _blankCommand;
        private DelegateCommand _measureCommand;

        public string ExperimentName
        {
            get => _experimentName;
            set => SetProperty(ref _experimentName, value);
        }

        public bool IsSetupVisible
        {
            get => _isSetupVisible;
            set => SetProperty(ref _isSetupVisible, value);
        }

        public string SetupToolTip
        {
            get => _setupToolTip;
            set => SetProperty(ref _setupToolTip, value);
        }

        public string MeasureSampleToolTip
        {
            get => _measureSampleToolTip;
            set => SetProperty(ref _measureSampleToolTip, value);
        }

        public string MeasureBlankToolTip
        {
            get => _measureBlankToolTip;
            set => SetProperty(ref _measureBlankToolTip, value);
        }

        public string NextSampleName
        {
            get => _nextSampleName;
            set => SetProperty(ref _nextSampleName, value);
        }

        public bool NameBaseEnabled { get; set; } = true;

        /// <summary>
        /// Where the sample is measured; it goes with each measurement as its beam path.
        /// </summary>
        public string Location { get; set; } = "Cuvette";

        public DelegateCommand BlankCommand
        {
            get => _blankCommand;
            set => SetProperty(ref _blankCommand, value);
        }

        public DelegateCommand MeasureCommand
        {
            get => _measureCommand;
            set => SetProperty(ref _measureCommand, value);
        }

        public DelegateCommand SetupCommand { get; set; }

        public DelegateCommand PrintCommand { get; set; }
    }
}
