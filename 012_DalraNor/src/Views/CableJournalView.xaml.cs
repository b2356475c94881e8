/*
 * Lets Esc undo a text box edit: the text is remembered when the box gains focus and restored on
 * Esc, and then focus moves to the element named focusable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalraNor.Views
{
    public partial class CableJournalView : UserControl
    {
        public CableJournalView()
        {
            InitializeComponent();
        }

        private string PreviousText { get; set; }

        private TextBox SelectedTextBox { get; set; }

        private void OnEsc(object sender, KeyEventArgs e)
        {
            // PreviousText stays null until some text box has gained focus, so Esc does nothing
            // before then.
            if (Key.Escape == e.Key && PreviousText != null)
            {
                SelectedTextBox.Text = PreviousText;
                focusable.Focus();
            }
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                SelectedTextBox = textBox;
                PreviousText = textBox.Text;
            }
        }
    }
}
