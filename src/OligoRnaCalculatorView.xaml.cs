/*
 * A WPF user control with no logic of its own; its constructor only loads the matching XAML.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    /// Interaction logic for OligoRnaCalculatorView.xaml
    /// </summary>
    public partial class OligoRnaCalculatorView : UserControl
    {
        public OligoRnaCalculatorView()
        {
            InitializeComponent();
        }
    }
}
