/*
 * Code-behind for a dialog view. The constructor makes the dialog window from the service locator
 * a child of the main window and centres it there. The other handlers filter keyboard and text
 * input for the view's text boxes. An integer box takes only unshifted digits and editing keys,
 * and a factor box keeps a decimal pattern. Sequence boxes take only nucleotide letters and are
 * regrouped into triplets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using Pegasus.Client.Core.Infrastructure;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.NucleicAcid
{
    /// <summary>
    ///     Interaction logic for MicroArraySetupView.xaml
    /// </summary>
    public partial class MicroArraySetupView
    {
        public MicroArraySetupView()
        {
            InitializeComponent();

            // Owner and placement are set only when the resolved instance is a WPF Window;
            // otherwise they are left as they were.
            if (ServiceLocator.Current.GetInstance<IDialogWindow>() is Window window)
            {
                window.Owner = GlobalSettings.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>
        /// Only digits, Tab, Backspace, Delete and the left and right arrows get through; points,
        /// minus signs, commas, letters and every other key are refused.
        /// </summary>
        private void IntegerTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 34 ~ 43, 74 ~ 83
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // A digit key pressed with either Shift held is refused, so only plain digits
                // reach the box.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    e.Handled = true;
                else
                    e.Handled = false;
            }
            else if ((e.Key == Key.Decimal) || (e.Key == Key.OemPeriod)) e.Handled = true;
            else if ((e.Key == Key.Subtract) || (e.Key == Key.OemMinus)) e.Handled = true;
            else if (e.Key == Key.OemComma) e.Handled = true;
            else if (e.Key == Key.Tab) e.Handled = false;
            else if ((e.Key == Key.Back) || (e.Key == Key.Delete) || (e.Key == Key.Left) || (e.Key == Key.Right)) e.Handled = false;
            else e.Handled = true;
        }

        private void TbFactor_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts the text as it would look after the typed text replaces the selection, e.g.
            // ".5", "12.", "3.14" or empty; a second point such as "1.2.3" is refused.
            var regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

            // The text is rebuilt as it would look after the input, by removing the selection and
            // inserting the typed text at its start. For example, "1.5" with "5" selected and "2"
            // typed becomes "1.2", which matches. A non-match sets Handled, which cancels the
            // input.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Remove((sender as TextBox).SelectionStart, (sender as TextBox).SelectionLength).Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.Focus();
                // Moving the caret to the end makes typing after a click continue after the
                // existing text.
                tb.CaretIndex = tb.Text.Length;
            }
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The allowed keys are A, C, G, Backspace, and T or U depending on whether TextBlock_T
            // is visible.
            var allowKeys = new List<Key>() { Key.A, Key.C, Key.G, Key.Back, TextBlock_T.IsVisible ? Key.T : Key.U };

            if (!allowKeys.Contains(e.Key))
            {
                // Ctrl+V is let through, so pasted text bypasses this key filter.
                if (e.Key != Key.V || (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    e.Handled = true;
                }
            }
        }

        private void TextBlockSequence_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Spaces are stripped before regrouping, so "ACG TA" plus a typed "C" becomes
                // "ACGTAC" and then "ACG TAC".
                var text    = tb.Text.Replace(" ", string.Empty);
                var builder = new StringBuilder();
                for (var index = 0; index < text.Length; index++)
                {
                    if (index > 0 && (index % 3 == 0)) builder.Append(' ');
                    builder.Append(text[index]);
                }

                tb.Text       = builder.ToString();
                // Replacing Text moves the caret, so it is put back at the end, including after an
                // edit in the middle.
                tb.CaretIndex = tb.Text.Length;
            }

            e.Handled = true;
        }
    }
}
