/*
 * An IValueConverter for one-way bindings: Convert picks the value given for true or for false,
 * and ConvertBack throws, so it cannot serve a two-way binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvreNix.Mobile.Helpers
{
    /// <summary>
    /// Converts a bool to one of two values, such as two colours or two images.
    /// </summary>
    public class ToggleConverter : IValueConverter
    {
        public ToggleConverter(object trueValue, object falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // The unboxing cast throws when the bound value is null or not a bool.
            return (bool)value ? _trueValue : _falseValue;
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        readonly object _trueValue;
        readonly object _falseValue;
    }
}
