/*
 * Wraps a caller-supplied delegate as a one-way binding converter: Convert runs the delegate on
 * non-null values, and ConvertBack throws NotSupportedException, so a binding that writes back
 * through it fails.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvreNix.Mobile.Helpers
{
    public class ActionConverter : IValueConverter
    {
        public ActionConverter(Func<object, object> convert)
        {
            _convert = convert;
        }

        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // A null value is returned unchanged without calling the delegate, so the delegate
            // never has to handle null.
            if (value == null)
                return value;

            return _convert(value);
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        Func<object, object> _convert;
    }
}
