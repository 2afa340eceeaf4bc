/*
 * Shows an error message in a WPF window. A null or empty message is replaced by a placeholder
 * prompt, the text is fixed at construction, and CloseCommand closes the window.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Design.UserControls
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
            if (string.IsNullOrEmpty(message))
                errorMessage = "Please define a message";
            else
                errorMessage = message;

            InitializeComponent();
        }

        /// <summary>
        /// Same as the single-argument constructor, but it also centres the window on the given
        /// owner.
        /// </summary>
        public ErrorMessageWindow(string message, Window owner)
        {
            if (string.IsNullOrEmpty(message))
                errorMessage = "Please define a message";
            else
                errorMessage = message;

            InitializeComponent();
            
            // CenterOwner only works when Owner is set, and both are set after InitializeComponent
            // and before the window is shown.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = owner;

        }


        private void CloseCommand(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
