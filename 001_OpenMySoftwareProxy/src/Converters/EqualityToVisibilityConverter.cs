using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OpenMySoftwareProxy.Converters
{
    /// <summary>
    /// Visible only when the bound value equals ConverterParameter after the parameter is parsed
    /// into the value's type. Null on either side gives Collapsed.
    /// </summary>
    internal class EqualityToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null || parameter is null)
                return Visibility.Collapsed;

            // According to the type of value, parse the parameter.
            var valueType = value.GetType();
            var paramStr = parameter.ToString();
            object paramValue = null;

            try
            {
                // Enum names parse case-insensitively, e.g. value Dark with parameter "dark" gives
                // Visible.
                if (valueType.IsEnum)
                    paramValue = Enum.Parse(valueType, paramStr, ignoreCase: true);
                else if (valueType == typeof(bool))
                    paramValue = bool.Parse(paramStr);
                else if (valueType == typeof(int))
                    paramValue = int.Parse(paramStr, culture);
                else if (valueType == typeof(string))
                    paramValue = paramStr;
                else
                    paramValue = System.Convert.ChangeType(paramStr, valueType, culture);
            }
            catch
            {
                // Unparsable text stays a string, so enum, bool and int values then always give
                // Collapsed.
                paramValue = paramStr;
            }

            return Equals(value, paramValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
