/*
 * Modal confirmation window for restoring from a file, whose bindings use the window itself as
 * data source and whose OK and Cancel set DialogResult and hide it.
 */
using System.Windows;
using System.Windows.Controls;


using RALLAREX.SoundTools;
using RALBEVAN.Framework;
using RALLAREX.SoundTools.Features.Main;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALLAREX.SoundTools.Model;


namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for RestoreFromFile.xaml
    /// </summary>
    public partial class RestoreFromFile : Window
    {
        public RestoreFromFile()
        {
            InitializeComponent();
        }

    
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult is only allowed on a window opened with ShowDialog, and doing
            // so ends that call with the chosen result.
            this.DialogResult = true;
            this.Hide();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
            this.Hide();
        }
    }
}
