/*
 * Turns a bound file extension into a relative PNG path under Images, for one-way bindings only.
 */
using System;
using System.Windows.Data;

namespace CyveVio.Primitives
{
    public sealed class FileExtensionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string extension = (string)value;
            // For example "txt" becomes "Images/txt.png".
            return "Images/" + extension + ".png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        
    }
}
