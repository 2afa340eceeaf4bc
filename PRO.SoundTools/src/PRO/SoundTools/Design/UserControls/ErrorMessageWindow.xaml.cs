/*
 * A WPF window that displays an error message, substituting placeholder text when the given one is
 * null or empty, and closes itself from its close handler.
 */
using System.Windows;

namespace PRO.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for ErrorMessageWindow.xaml
    /// </summary>
    public partial class ErrorMessageWindow : Window
    {
        private string errorMessage;
        public string ErrorMessage { get { return errorMessage; } }

        public ErrorMessageWindow(string message)
        {
            // The message is set before InitializeComponent, so it already holds its final value
            // when the window's content loads.
            if (string.IsNullOrEmpty(message))
            {
                errorMessage = "Please define a message";
            }
            else
            {
                errorMessage = message;
            }
            InitializeComponent();
        }

        private void CloseCommand(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
