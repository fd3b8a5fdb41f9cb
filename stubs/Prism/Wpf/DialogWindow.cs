// WPF part of the Prism stand-in: the window a dialog's view is shown in. A host registers it as
// IDialogWindow; it cannot run without WPF, so it is checked by reading.
using System.Windows;
using Prism.Services.Dialogs;

namespace Prism.Services.Dialogs
{
    public class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
