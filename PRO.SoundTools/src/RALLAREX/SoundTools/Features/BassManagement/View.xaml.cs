/*
 * Code-behind for a WPF window. When the window loads, it tells its view model through
 * OnViewLoaded, and a close handler shuts the window.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Features.BassManagement
{
    public partial class View : Window
    {
        public View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already be a ViewModel. A null DataContext throws
        /// NullReferenceException, and another type throws InvalidCastException.
        /// </summary>
        private void _ParentView_Loaded(object sender, RoutedEventArgs e)
        {
            ((ViewModel)DataContext).OnViewLoaded();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GainUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void GainUserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void bassManagementChannelUserControl2_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
