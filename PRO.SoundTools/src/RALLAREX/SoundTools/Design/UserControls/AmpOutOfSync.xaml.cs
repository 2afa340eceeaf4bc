/*
 * A window that reports the user's choice through DialogResult: OK sets it to true, Cancel sets it
 * to false, and either one then hides the window. The second constructor also sets Owner.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for AmpOutOfSync.xaml
    /// </summary>
    public partial class AmpOutOfSync : Window
    {
        public AmpOutOfSync()
        {
            InitializeComponent();
        }

        public AmpOutOfSync(Window owner) : this()
        {
            Owner = owner;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Makes the XAML bindings resolve against the window's own members.
            this.DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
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
