/*
 * Gives the setup and help dialogs one shared close path through Prism. The view binds
 * CloseDialogCommand, and its string parameter goes through CreateResult into the RequestClose
 * event. Prism's dialog service handles that event: it closes the window and hands the result to
 * the callback given to ShowDialog. Derived view models change the outcome by overriding
 * CreateResult, CanExecuteCloseDialog or the IDialogAware hooks. The extension methods open each
 * dialog by passing the view name it is registered under; the two help dialogs pass no callback.
 */
using System;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Base of the setup dialogs: CloseDialogCommand closes the dialog with the result that
    /// CreateResult makes from the command's parameter.
    /// </summary>
    public abstract class DialogViewModelBase : BindableBase, IDialogAware
    {
        protected DialogViewModelBase()
        {
            // Resolved from the global service locator while the object is being built, so the
            // container must be ready before any dialog view model is created.
            EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // CanExecuteCloseDialog is only checked again when RaiseCanExecuteChanged is called,
            // so a subclass whose rule changes must call it.
            CloseDialogCommand = new DelegateCommand<string>(CloseDialog, CanExecuteCloseDialog);
        }

        public event Action<IDialogResult> RequestClose;

        public string Title { get; set; }

        public DelegateCommand<string> CloseDialogCommand { get; }

        protected IEventAggregator EventAggregator { get; }

        public virtual bool CanCloseDialog() => true;

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
        }

        protected virtual bool CanExecuteCloseDialog(string parameter) => true;

        /// <summary>
        /// OK when the parameter is "true", else Cancel, with no values.
        /// </summary>
        protected virtual DialogResult CreateResult(string parameter)
        {
            // The match is exact and case-sensitive: "True", "false" or null all give Cancel. The
            // empty DialogParameters lets callbacks read Parameters without a null check.
            return new DialogResult(parameter == "true" ? ButtonResult.OK : ButtonResult.Cancel, new DialogParameters());
        }

        private void CloseDialog(string parameter)
        {
            // Nothing happens if no handler is attached yet.
            RequestClose?.Invoke(CreateResult(parameter));
        }
    }

    /// <summary>
    /// Each dialog is registered under the name of its view.
    /// </summary>
    public static class DialogServiceExtensions
    {
        public static void ShowOligoDNASetupDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback) =>
            dialogService.ShowDialog("OligoDnaCalculatorView", parameters, callback);

        public static void ShowOligoRNASetupDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback) =>
            dialogService.ShowDialog("OligoRnaCalculatorView", parameters, callback);

        public static void ShowCustomFactorSetupDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback) =>
            dialogService.ShowDialog("CustomFactorSetupView", parameters, callback);

        public static void ShowMicroArraySetupDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback) =>
            dialogService.ShowDialog("MicroArraySetupView", parameters, callback);

        /// <summary>
        /// With a null callback the caller gets nothing back when the dialog closes.
        /// </summary>
        public static void ShowWibHelpWebDialog(this IDialogService dialogService, IDialogParameters parameters) =>
            dialogService.ShowDialog("WibHelpWebView", parameters, null);

        public static void ShowWibHelpSelectionDialog(this IDialogService dialogService, IDialogParameters parameters) =>
            dialogService.ShowDialog("WibHelpSelectionView", parameters, null);
    }
}
