/*
 * Builds two static arrays of nine frozen brushes in a static constructor, so they exist before
 * the class is first used. Entries at the same index share RGB values, except the last one.
 * Brushes are fully opaque, while the first eight RenderBrushes have alpha zero and the ninth has
 * a partial alpha.
 */
using System.Windows.Media;

namespace RALLAREX.SoundTools.Visuals
{

    public class CustomColors
    {
        public static SolidColorBrush[] RenderBrushes;
	    static CustomColors()
		{
            RenderBrushes = new[]
            {
                new SolidColorBrush(Color.FromArgb(0x00, 0x67, 0x86, 0xaa)),
                new SolidColorBrush(Color.FromArgb(0x00, 0xd7, 0x6b, 0x69)),
                new SolidColorBrush(Color.FromArgb(0x00, 0x6f, 0x84, 0x40)),
                new SolidColorBrush(Color.FromArgb(0x00, 0x73, 0x59, 0x87)),
                new SolidColorBrush(Color.FromArgb(0x00, 0x59, 0x84, 0x7d)),
                
                new SolidColorBrush(Color.FromArgb(0x00, 0xa3, 0x47, 0x47)),
                new SolidColorBrush(Color.FromArgb(0x00, 0xcc, 0xa4, 0x42)),
                new SolidColorBrush(Color.FromArgb(0x00, 0xac, 0xbc, 0x71)),
                new SolidColorBrush(Color.FromArgb(0x28, 0xf7, 0xc0, 0x7c))
            };
            // Freezing makes each brush unmodifiable, which lets WPF share it across threads and
            // skip change tracking.
            foreach (var brush in RenderBrushes)
            {
                brush.Freeze();
            }
            Brushes = new[]
            {
                new SolidColorBrush(Color.FromArgb(0xff, 0x67, 0x86, 0xaa)),
                new SolidColorBrush(Color.FromArgb(0xff, 0xd7, 0x6b, 0x69)),
                new SolidColorBrush(Color.FromArgb(0xff, 0x6f, 0x84, 0x40)),
                new SolidColorBrush(Color.FromArgb(0xff, 0x73, 0x59, 0x87)),
                new SolidColorBrush(Color.FromArgb(0xff, 0x59, 0x84, 0x7d)),
                
                new SolidColorBrush(Color.FromArgb(0xff, 0xa3, 0x47, 0x47)),
                new SolidColorBrush(Color.FromArgb(0xff, 0xcc, 0xa4, 0x42)),
                new SolidColorBrush(Color.FromArgb(0xff, 0xac, 0xbc, 0x71)),
                new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x4E, 0xbc))
            };
            foreach (var brush in Brushes)
            {
                brush.Freeze();
            }
		}
        /// <summary>
        /// This field is assigned in the static constructor above, even though it is declared after
        /// it.
        /// </summary>
        public static SolidColorBrush[] Brushes;
    }
}
