/*
 * Inverts a boolean for WPF bindings, so true becomes false and false becomes true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RALLAREX.SoundTools.Features.Main
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only bool targets are accepted and any other target type throws; a value that is not
            // a bool fails the cast.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back always throws, so the converter suits one-way bindings only.
            throw new NotSupportedException();
        }
    }
}
