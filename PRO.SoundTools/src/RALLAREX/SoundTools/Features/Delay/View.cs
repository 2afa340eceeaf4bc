/*
 * Code-behind for the delay window. It sets the window icon from a packed resource and commits
 * bound values to their sources on demand: when Enter is pressed in a text box, and when the mouse
 * is released on the delay slider.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RALLAREX.SoundTools.Features.Delay
{
    public partial class View
    {
        public View()
        {
            InitializeComponent();
            var uri = new System.Uri("pack://application:,,,/PRO.SoundTools;component/BlueWindow32x32.ico.");
            Icon = BitmapFrame.Create(uri);
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Enter from being processed further up the element
                // tree.
                e.Handled = true;

                // Pushes the typed text into the bound property right away, then does the same for
                // the gain slider's value.
                var binding1 = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                binding1.UpdateSource();

                gainSlider.GetBindingExpression(Slider.ValueProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Commits the slider position only when the drag ends, instead of on every intermediate
        /// movement.
        /// </summary>
        private void DelaySliderOnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            (sender as Slider).GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
