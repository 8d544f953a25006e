using System;
using System.Windows;
using System.Windows.Data;

namespace ScanUtilityLauncher.Views.Converters
{
    /// <summary>
    /// This class is a Converter to convert a boolean value into a visibility.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a boolean value into a Visibility.
        /// </summary>
        /// <param name="value">boolean value</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">Culture info</param>
        /// <returns>visibility</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a boolean true, including null, maps to Collapsed rather than
            // Hidden, so no layout space is kept.
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a Visibility into a boolean value.
        /// </summary>
        /// <param name="value">Visibility</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">Culture info</param>
        /// <returns>boolean value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed convert back to false, and so does any non-Visibility
            // value.
            return (value is Visibility) && ((Visibility)value == Visibility.Visible);
        }
    }
}
