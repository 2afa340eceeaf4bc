/*
 * One-way WPF binding converter that negates a boolean value; converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only bool targets are accepted; any other target type throws before the value is
            // read.
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // A null or non-bool source value throws on this unboxing.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
