/*
 * Turns a download flag into an icon file name for bindings: false gives download.png and true
 * gives downloaded.png. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elnera
{
    public class BooleanToStringConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boolean; null or any other type makes this cast throw.
            var status = (bool)value;
            if (!status)
            {
                return "download.png";
            }
            return "downloaded.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
