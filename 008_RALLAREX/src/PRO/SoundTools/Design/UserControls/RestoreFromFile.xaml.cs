using System.Windows;
using System.Windows.Controls;


using SoundTools.Utility;
using PRO.SoundTools;
using RALBEVAN.Framework;
using PRO.SoundTools.Features.General;
using PRO.SoundTools.Features.Main;
using RALBEVAN.RENNEDOR.Library_Objects;
using PRO.SoundTools.Model;


namespace PRO.SoundTools.Design.UserControls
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
            // Bindings in the window resolve against the window itself.
            this.DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult ends ShowDialog with this value. WPF throws if the window was
            // opened with Show.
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
