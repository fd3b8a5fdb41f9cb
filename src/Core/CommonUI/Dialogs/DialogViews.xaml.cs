/*
 * Code-behind for three dialog views; each constructor only loads its XAML, and the class names
 * match the view names the dialog extension methods pass to ShowDialog.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public partial class CustomFactorSetupView : UserControl
    {
        public CustomFactorSetupView()
        {
            InitializeComponent();
        }
    }

    public partial class WibHelpWebView : UserControl
    {
        public WibHelpWebView()
        {
            InitializeComponent();
        }
    }

    public partial class WibHelpSelectionView : UserControl
    {
        public WibHelpSelectionView()
        {
            InitializeComponent();
        }
    }
}
