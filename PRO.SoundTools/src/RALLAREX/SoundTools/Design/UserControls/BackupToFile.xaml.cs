/*
 * Code-behind for a dialog that binds to itself once loaded and hides on OK or Cancel, leaving
 * DialogResult true or false for the caller to read.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Design.UserControls
{
	/// <summary>
	/// Interaction logic for BackupToFile.xaml
	/// </summary>
	public partial class BackupToFile
	{
		public BackupToFile()
		{
			InitializeComponent();
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Markup bindings then resolve against this control's own properties.
            this.DataContext = this;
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
