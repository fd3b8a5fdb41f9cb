/*
 * View models for three dialogs: the custom factor editor, a single help page and a list of help
 * pages. Each reads its inputs in OnDialogOpened. The selection dialog opens the web dialog
 * itself, so data goes from "WibHelpLevels" to the chosen level's Help, which is passed on as
 * "HelpUrl". Only the factor dialog returns a value to its caller.
 */
using System.Collections.Generic;
using CommonServiceLocator;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Edits the custom concentration factor; OK returns it as "Factor", Cancel returns nothing.
    /// </summary>
    public class CustomFactorSetupViewModel : DialogViewModelBase
    {
        private float _factor;

        public float Factor
        {
            get => _factor;
            set => SetProperty(ref _factor, value);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Without the key, Factor keeps its current value, which is 0 for a new view model.
            if (parameters.TryGetValue("Factor", out float factor))
            {
                Factor = factor;
            }
        }

        protected override DialogResult CreateResult(string parameter)
        {
            // Only "true" puts the factor in the result; any other parameter goes to the base
            // Cancel, which carries no values.
            return parameter == "true"
                ? new DialogResult(ButtonResult.OK, new DialogParameters { { "Factor", Factor } })
                : base.CreateResult(parameter);
        }
    }

    /// <summary>
    /// Shows one help page, given as "HelpUrl".
    /// </summary>
    public class WibHelpWebViewModel : DialogViewModelBase
    {
        public string HelpUrl { get; private set; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            HelpUrl = parameters.GetValue<string>("HelpUrl");
            Title = parameters.GetValue<string>("Title");
            // HelpUrl's private auto-setter raises no change notification, so the view is told
            // here.
            RaisePropertyChanged(nameof(HelpUrl));
        }
    }

    /// <summary>
    /// Lists the help pages of a sample's findings ("WibHelpLevels"); choosing one opens it.
    /// </summary>
    public class WibHelpSelectionViewModel : DialogViewModelBase
    {
        public WibHelpSelectionViewModel()
        {
            // The command has no CanExecute, so every listed level can be chosen.
            ShowHelpCommand = new DelegateCommand<WibHelpLevel>(ShowHelp);
        }

        public List<WibHelpLevel> WibHelpLevels { get; private set; }

        public DelegateCommand<WibHelpLevel> ShowHelpCommand { get; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            WibHelpLevels = parameters.GetValue<List<WibHelpLevel>>("WibHelpLevels");
            Title = Strings.WibHelpTitle;
            RaisePropertyChanged(nameof(WibHelpLevels));
        }

        private void ShowHelp(WibHelpLevel helpLevel)
        {
            // Opens the page dialog over this one with no callback; this list dialog is not closed
            // here.
            ServiceLocator.Current.GetInstance<IDialogService>().ShowWibHelpWebDialog(new DialogParameters { { "HelpUrl", helpLevel.Help }, { "Title", Strings.WibHelpTitle } });
        }
    }
}
