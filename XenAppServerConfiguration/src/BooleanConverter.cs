using System;
using System.Globalization;
using System.Windows.Data;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Shows a bool as one of two values (the opposite bool, a visibility, a text such as Yes or No);
    /// back from the view, the true value gives true and any other false.
    /// </summary>
    public sealed class BooleanConverter : IValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
