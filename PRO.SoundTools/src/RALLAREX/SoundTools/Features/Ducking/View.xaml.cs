/*
 * Window code-behind whose OnLoaded handler calls OnViewLoaded on the Ducking view model held in
 * its DataContext.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Features.Ducking
{
    public partial class View : Window
    {
        public View()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((ViewModel)DataContext).OnViewLoaded();
        }
    }
}
