/*
 * Code-behind for the microarray measurement view: it keeps the grid scrolled to its latest
 * selection, lets only digits and a few editing keys reach integer text boxes, refreshes
 * right-click menu commands before the menu appears, and copies typed values into the bound
 * wavelength container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pegasus.Client.Modules.AppBase;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    /// Interaction logic for MicroArrayMeasureView.xaml
    /// </summary>
    public partial class MicroArrayMeasureView : UserControl, IMeasureView
    {
        public MicroArrayMeasureView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because PcDataGrid only exists once the XAML
            // has been loaded.
            PcDataGrid.SelectionChanged += PcDataGrid_SelectionChanged;
        }

        private void PcDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PcDataGrid.SelectedItem != null)
            {
                // Scrolls to the last entry of SelectedItems rather than to SelectedItem, which is
                // the first selected item, so a growing multi-selection follows the newest row.
                PcDataGrid.ScrollIntoView(PcDataGrid.SelectedItems[PcDataGrid.SelectedItems.Count - 1]);
            }
        }

        /// <summary>
        /// Marking a key handled in the preview (tunnelling) phase stops it before the TextBox
        /// inserts it. Keys not listed, such as Up, Down, Home and End, fall into the final branch
        /// and are blocked too.
        /// </summary>
        private void IntegerTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key >= Key.D0) && (e.Key <= Key.D9)) || ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)))
            {
                // On common layouts Shift with a digit key types a symbol, so it is blocked even
                // though the key itself is a digit.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    e.Handled = true; // Disable Shift + numbers.
                }
                else
                {
                    e.Handled = false; // Enable Numbers.
                }
            }
            else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                e.Handled = true; // Disable "." (point)
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                e.Handled = true; // Disable "-" (minus)
            }
            else if (e.Key == Key.OemComma)
            {
                e.Handled = true; // Disable "," (comma)
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false; // Enable Tab.
            }
            else if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false; // Enable Backspace, Delete, Leftarrow, Rightarrow.
            }
            else
            {
                e.Handled = true; // Disable all the rest keys (letters, symbols etc).
            }
        }

        /// <summary>
        /// Raising CanExecuteChanged makes each menu item query its command again, so its enabled
        /// state matches the current row state when the menu opens. Every item must be a MenuItem
        /// whose Command is a Prism DelegateCommand or null, otherwise the cast throws.
        /// </summary>
        private void RightClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row == null) return;

            var contextMenu = row.ContextMenu;
            if (contextMenu == null) return;

            if (contextMenu.Visibility != Visibility.Visible)
            {
                return;
            }

            foreach (var menuItem in contextMenu.Items)
            {
                var delegateCommand = (Prism.Commands.DelegateCommand) ((MenuItem) menuItem).Command;
                delegateCommand?.RaiseCanExecuteChanged();
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox) sender;
            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            // Unparsable text, empty text and "0" all leave tbValue at 0 and take the clearing
            // path below.
            int.TryParse(textBox.Text, out int tbValue);
            // Example: "450" sets TbValue to 450 and leaves Hz unchanged, while "" or "0" clears
            // both TbValue and Hz. The binding source must be a WavelengthContainer.
            if (tbValue != 0)
            {
                ((Core.ViewObjects.WavelengthContainer) bindingExpression.ResolvedSource).TbValue = tbValue;
                return;
            }

            ((Core.ViewObjects.WavelengthContainer)bindingExpression.ResolvedSource).TbValue = null;
            ((Core.ViewObjects.WavelengthContainer)bindingExpression.ResolvedSource).Hz = null;
        }
    }
}
