/*
 * Converts between an enum value and a bool by comparing the value's name with the binding
 * parameter, ignoring case.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenneNor.PublicUI.WPF.Utils.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetTyp, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return false;

            var enumValue = value.ToString();
            var paramValue = parameter.ToString();

            return enumValue.Equals(paramValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return null;
            var result = (bool)value;
            var paramValue = parameter.ToString();

            // True parses the parameter into targetType, so "Red" gives the Red member. False
            // gives null rather than any enum value.
            return (result ? System.Enum.Parse(targetType, paramValue) : null);
        }
    }
}
