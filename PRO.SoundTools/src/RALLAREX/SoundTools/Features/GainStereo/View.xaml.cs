/*
 * Window code-behind that only loads its XAML content, with no added logic.
 */
using System.Windows;

namespace RALLAREX.SoundTools.Features.GainStereo
{
    public partial class View : Window
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
