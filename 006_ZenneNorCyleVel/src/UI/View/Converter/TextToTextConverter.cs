using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZenneNor.CyleVel.UI.View.Converter
{
    /// <summary>
    /// Converts between two known text values.
    /// Furthermore known text values may be passed as a dictionary. TextMapping dictionary stores value pairs.
    /// Whenever one of these values is passed as incoming value, the other is converted and returned in reverse.
    /// </summary>
    public class TextToTextConverter : Freezable, IValueConverter
    {
        public static readonly DependencyProperty TextMappingProperty = DependencyProperty.Register("TextMapping", typeof(Dictionary<string, string>), typeof(TextToTextConverter));

        /// <summary>
        /// Dictionary of known word pairs
        /// </summary>
        public Dictionary<string, string> TextMapping
        {
            get => (Dictionary<string, string>)this.GetValue(TextMappingProperty);
            set => this.SetValue(TextMappingProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (TextMapping != null && value != null && TextMapping.ContainsKey((string)value))
            {
                return TextMapping[(string)value];
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (TextMapping != null && TextMapping.ContainsValue((string)value))
            {
                foreach (var entry in TextMapping)
                {
                    if (entry.Value == (string)value)
                    {
                        return entry.Key;
                    }
                }
            }

            return value;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TextToTextConverter();
        }
    }
}
