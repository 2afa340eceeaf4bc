/*
 * Builds two parallel sets of nine frozen WPF brushes once, in the static constructor, and shares
 * them through public static arrays. RenderBrushes and Brushes use the same RGB values at the same
 * indexes and differ only in alpha, so index i picks the same hue in both sets.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PRO.SoundTools.Visuals
{
    public class CustomColors
    {
        public static SolidColorBrush[] RenderBrushes;

        public static SolidColorBrush[] Brushes;

        static CustomColors()
        {
            // The first eight use alpha 0, which WPF draws fully transparent; only the ninth, at
            // alpha 60 of 255, shows as a faint tint.
            RenderBrushes = new SolidColorBrush[] 
            {
                new SolidColorBrush(Color.FromArgb(0, 103, 134, 170)),
                new SolidColorBrush(Color.FromArgb(0, 215, 107, 105)),
                new SolidColorBrush(Color.FromArgb(0, 111, 132, 64)),
                new SolidColorBrush(Color.FromArgb(0, 115, 89, 135)),
                new SolidColorBrush(Color.FromArgb(0, 89, 132, 125)),
                new SolidColorBrush(Color.FromArgb(0, 163, 71, 71)),
                new SolidColorBrush(Color.FromArgb(0, 204, 164, 66)),
                new SolidColorBrush(Color.FromArgb(0, 172, 188, 113)),
                new SolidColorBrush(Color.FromArgb(60, 0, 78, 188))
            };
            // Freezing makes each brush immutable, which lets WPF share it across threads and skip
            // change tracking.
            for (int i = 0; i < RenderBrushes.Length; ++i)
            {
                RenderBrushes[i].Freeze();
            }

            Brushes = new SolidColorBrush[] 
            {
                new SolidColorBrush(Color.FromArgb(255, 103, 134, 170)),
                new SolidColorBrush(Color.FromArgb(255, 215, 107, 105)),
                new SolidColorBrush(Color.FromArgb(255, 111, 132, 64)),
                new SolidColorBrush(Color.FromArgb(255, 115, 89, 135)),
                new SolidColorBrush(Color.FromArgb(255, 89, 132, 125)),
                new SolidColorBrush(Color.FromArgb(255, 163, 71, 71)),
                new SolidColorBrush(Color.FromArgb(255, 204, 164, 66)),
                new SolidColorBrush(Color.FromArgb(255, 172, 188, 113)),
                new SolidColorBrush(Color.FromArgb(255, 0, 78, 188))
            };
            // The loop bound is taken from RenderBrushes, which has the same nine entries as
            // Brushes.
            for (int i = 0; i < RenderBrushes.Length; ++i)
            {
                Brushes[i].Freeze();
            }
        }
    }
}
