using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALLAREX.SoundTools.Features.Ducking
{
    /// <summary>
    /// Interaction logic for DuckingChannelUserControl.xaml
    /// </summary>
    public partial class DuckingChannelUserControl : UserControl
    {
        /// <summary>
        /// The chanel number.
        /// </summary>
        public int ChannelNumber;
        /// <summary>
        /// Constructor. Initializes the user control
        /// </summary>
        public DuckingChannelUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sliders bind with UpdateSourceTrigger=Explicit, so dragging only moves the thumb;
        /// the value is sent once, when the left button is released.
        /// </summary>
        private void SliderOnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            var bindingExpression = ((Slider) sender).GetBindingExpression(Slider.ValueProperty);
            if (bindingExpression != null)
                bindingExpression.UpdateSource();
        }
    }
}
