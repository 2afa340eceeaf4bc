/*
 * Code-behind for a WPF user control that pushes slider and text box values to their bound sources
 * on demand. Pressing Return in a text box commits the text box's Text binding and then the delay
 * slider's Value binding. Releasing the left mouse button on the slider commits its value.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace RALLAREX.SoundTools.Features.Advanced
{
    public partial class DelayUserControl : UserControl
    {
        public DelayUserControl()
        {
            InitializeComponent();
        }

        private new void KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Return is marked handled so it goes no further, and the text is written to its
            // source before the slider's value is pushed.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
                delaySlider.GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
            }
        }

        /// <summary>
        /// The slider's Value binding is committed only when the left mouse button is released.
        /// </summary>
        private void DelaySliderOnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            ((Slider)sender).GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
        }
    }
}
