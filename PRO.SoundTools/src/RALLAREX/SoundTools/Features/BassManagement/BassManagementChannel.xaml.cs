/*
 * A bass-management channel control that holds a public channel number. Releasing a mouse button
 * over its slider pushes the slider's current Value through its binding to the source.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALLAREX.SoundTools.Features.BassManagement
{
    /// <summary>
    /// UserControl that is used in Bass Management.
    /// </summary>
    public partial class BassManagementChannelUserControl : UserControl
    {
        public int ChannelNumber;

        public BassManagementChannelUserControl()
        {
            InitializeComponent();
        }

        private void SliderOnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            Slider source = (Slider)sender;
            // Throws NullReferenceException if Value has no binding.
            source.GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }
    }
}
