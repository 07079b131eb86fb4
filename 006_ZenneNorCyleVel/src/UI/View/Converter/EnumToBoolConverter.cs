using System;
using System.Globalization;
using System.Windows.Data;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;

namespace ZenneNor.CyleVel.UI.View.Converter
{
    /// <summary>
    ///     Enum to Boolean Value Converter
    /// </summary>
    public class EnumToBoolConverter : IValueConverter
    {
        /// <summary>
        ///     Converts enum value to boolean
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <param name="targetTyp">Converter target type</param>
        /// <param name="parameter">Enum value name to compare</param>
        /// <param name="culture">Culture settings</param>
        public object Convert(object value, Type targetTyp, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var checkValue = value.ToString();

            var targetValue = parameter.ToString();

            return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            var useValue = (bool) value;
            var targetValue = parameter.ToString();

            if (useValue)
            {
                return Enum.Parse(targetType, targetValue);
            }

            return null;
        }
    }
}
