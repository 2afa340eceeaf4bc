/*
 * Confirm-or-cancel dialog with an optional replacement message, reporting the choice through
 * DialogResult the same way for either constructor.
 */
using System.Windows;

namespace PRO.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for RestToFactory
    /// </summary>
    public partial class RestToFactory : Window
    {
        public RestToFactory(string messageText)
        {
            InitializeComponent();

            // An empty string keeps the message text defined in the markup; messageText must not
            // be null, because Length is read without a check.
            if (messageText.Length > 0)
            {
                Message.Text = messageText;
            }
        }

        /// <summary>
        /// Leaves the message exactly as the markup defines it.
        /// </summary>
        public RestToFactory()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs eventArgs)
        {
            DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs eventArgs)
        {
            // With ShowDialog, this returns true from the modal call; the cancel handler returns
            // false instead.
            DialogResult = true;
            Hide();
        }

        private void OnCancelClick(object sender, RoutedEventArgs eventArgs)
        {
            DialogResult = false;
            Hide();
        }
    }
}
