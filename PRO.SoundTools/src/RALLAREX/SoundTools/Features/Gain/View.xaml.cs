using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RALLAREX.SoundTools.Features.Gain
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : Window
    {
        /// <summary>
        /// Both controls bind Gain with UpdateSourceTrigger=Explicit, so the view model sees a new
        /// value only when the handlers below call UpdateSource.
        /// </summary>
        public View()
        {
            InitializeComponent();
            Icon = BitmapFrame.Create(new System.Uri("pack://application:,,,/PRO.SoundTools;component/BlueWindow32x32.ico."));
        }

        /// <summary>
        /// Return commits the typed text and then the slider. Handled keeps the key from reaching
        /// other handlers.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            var myTextBox = sender as System.Windows.Controls.TextBox;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                var expr = myTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                expr.UpdateSource();
                gainSlider.GetBindingExpression(System.Windows.Controls.Slider.ValueProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Writes Gain only when the mouse is released, not for every position during a drag.
        /// </summary>
        private void GainSliderOnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            var mySlider = (System.Windows.Controls.Slider)sender;
            mySlider.GetBindingExpression(System.Windows.Controls.Slider.ValueProperty).UpdateSource();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
