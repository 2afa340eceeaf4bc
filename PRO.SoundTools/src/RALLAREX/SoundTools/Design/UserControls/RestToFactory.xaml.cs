/*
 * A confirmation dialog whose message text can be replaced when it is constructed. OK sets
 * DialogResult to true and Cancel sets it to false, then the window hides, so the caller reads the
 * choice from DialogResult.
 */
using System;
using System.Windows;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for RestToFactory.xaml
    /// </summary>
    public partial class RestToFactory : Window
    {
        public RestToFactory(String messageText)
        {
            InitializeComponent();
            // An empty string keeps the message defined in the XAML; a null argument throws here.
            if (messageText.Length > 0)
            {
                Message.Text = messageText;
            }
        }

        public RestToFactory()
        {
            InitializeComponent();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window becomes its own binding source, so its XAML bindings resolve against its
            // own members.
            DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Hide();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Hide();
        }
    }
}
