/*
 * A confirmation window whose OK and Cancel buttons set DialogResult to true or false and then
 * close it, so the caller of ShowDialog gets that choice as its return value.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for DataChangedView.xaml
    /// </summary>
    public partial class DataChangedView : Window
    {
        public DataChangedView()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
