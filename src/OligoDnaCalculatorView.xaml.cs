/*
 * A WPF user control whose constructor only calls InitializeComponent to load its XAML, with no
 * behaviour of its own.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    /// Interaction logic for OligoDnaCalculatorView.xaml
    /// </summary>
    public partial class OligoDnaCalculatorView : UserControl
    {
        public OligoDnaCalculatorView()
        {
            InitializeComponent();
        }
    }
}
