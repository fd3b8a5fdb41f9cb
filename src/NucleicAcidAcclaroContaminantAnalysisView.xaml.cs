/*
 * Code-behind for the contaminant analysis view; when the view finishes loading, it gives keyboard
 * focus to PcDataGrid.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class NucleicAcidAcclaroContaminantAnalysisView : UserControl
    {
        public NucleicAcidAcclaroContaminantAnalysisView()
        {
            this.InitializeComponent();
        }

        private void AcclaroContaminantAnalysisView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.PcDataGrid.Focus();
        }
    }
}
