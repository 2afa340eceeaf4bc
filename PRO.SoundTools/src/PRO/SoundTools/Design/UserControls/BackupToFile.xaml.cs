/*
 * Confirm-or-cancel dialog window that binds to itself and reports the user's choice through
 * DialogResult.
 */
using System.Windows;

namespace PRO.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for BackupToFile
    /// </summary>
    public partial class BackupToFile : Window
    {
        public BackupToFile()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs eventArgs)
        {
            // Pointing DataContext at the window lets bindings in the markup resolve against this
            // window's own properties.
            DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs eventArgs)
        {
            // For a window opened with ShowDialog, setting DialogResult ends the modal call and
            // hands true back to the caller.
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
