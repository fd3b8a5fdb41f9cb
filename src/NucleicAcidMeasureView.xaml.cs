/*
 * A WPF user control that implements IMeasureView; its constructor only loads its XAML markup.
 */
using System.Windows.Controls;
using Pegasus.Client.Modules.AppBase;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    /// Interaction logic for NucleicAcidMeasureView.xaml
    /// </summary>
    public partial class NucleicAcidMeasureView : UserControl, IMeasureView
    {
        public NucleicAcidMeasureView()
        {
            InitializeComponent();
        }
    }
}
