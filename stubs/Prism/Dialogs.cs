// Stand-in for Prism's dialog service (Prism is not served by any registry here). A dialog is found by
// the name it was registered under; its view model gets OnDialogOpened, and the result it closes with
// goes to the caller's callback. Where the host registered an IDialogWindow (DialogWindow, WPF), the
// view is shown in it, modally.
using System;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }

        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public ButtonResult Result { get; }

        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogWindow
    {
        object Content { get; set; }

        object DataContext { get; set; }

        string Title { get; set; }

        void Close();

        bool? ShowDialog();
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var dialog = (IDialogAware)_container.Resolve(_container.GetViewModelType(name));
            var window = _container.IsRegistered(typeof(IDialogWindow)) ? (IDialogWindow)_container.Resolve(typeof(IDialogWindow)) : null;
            dialog.RequestClose += result =>
            {
                if (!dialog.CanCloseDialog())
                {
                    return;
                }

                window?.Close();
                dialog.OnDialogClosed();
                callback?.Invoke(result);
            };
            dialog.OnDialogOpened(parameters ?? new DialogParameters());
            // When no IDialogWindow is registered, this stub shows no view and returns right after
            // OnDialogOpened, so the dialog stays open until its view model raises RequestClose.
            // Prism always resolves a dialog window and shows the view in it.
            if (window == null)
            {
                return;
            }

            window.DataContext = dialog;
            window.Content = _container.CreateView(name, dialog);
            window.Title = dialog.Title;
            window.ShowDialog();
        }
    }
}
