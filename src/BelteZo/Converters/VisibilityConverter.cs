using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelteZo.Converters
{
    /// <summary>
    /// Converter for an object to a visibility
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert an object to a visibility
        /// </summary>
        /// <param name="value">value to process</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">"true" to invert the result</param>
        /// <param name="culture"> not used</param>
        /// <returns>Converted value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the parameter "true" inverts the result. TryParse leaves false for any other
            // text, so no parameter means no inversion.
            bool visibility = false;
            if (parameter != null)
            {
                bool.TryParse(parameter as string, out visibility);
            }

            // The order matters: ints become bools before the non-bool check, otherwise 0 would
            // count as true. Null becomes false, and any other non-bool object becomes true.
            // Example: 3 gives Visible and 0 gives Collapsed; with "true", 3 gives Collapsed.
            if(value is int)
            {
                value = (int)value != 0 ? true : false;
            }

            if (value == null)
            {
                value = false;
            }

            if (!(value is bool))
            {
                value = true;
            }

            if ((bool)value)
            {
                return visibility == false ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return visibility == false ? Visibility.Collapsed : Visibility.Visible;
            }

        }

        /// <summary>
        /// Converting back is not supported
        /// </summary>
        /// <param name="value">not used</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>Never returns</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
