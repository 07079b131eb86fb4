/*
 * Picks the text label of a toggle switch from two bound values. Index 0 holds the
 * ToggleSwitchNaming convention and index 1 holds the bool state. The state chooses the on side or
 * the off side, and the convention chooses the word pair.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.i18n;

#pragma warning disable 1591

namespace ZenneNor.CyleVel.UI.View.Converter
{
    public class ToggleEnumToNamingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each of these properties resolves the translation manager and translates its key every
        /// time it is read, so no text is cached.
        /// </summary>
        private static string OnString => IocContainer.Get<ITranslationManager>().Translate("ToggleSwitch_On").ToString();

        private static string OffString => IocContainer.Get<ITranslationManager>().Translate("ToggleSwitch_Off").ToString();

        private static string YesString => IocContainer.Get<ITranslationManager>().Translate("ToggleSwitch_Yes").ToString();

        private static string NoString => IocContainer.Get<ITranslationManager>().Translate("ToggleSwitch_No").ToString();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The values array needs at least two items of exactly these types. Anything else in
            // either slot makes the cast throw.
            var namingConvention = (ToggleSwitchNaming) values[0];
            var state = (bool) values[1];

            if (state)
            {
                switch (namingConvention)
                {
                    case ToggleSwitchNaming.OnOff:
                        return OnString;
                    case ToggleSwitchNaming.YesNo:
                        return YesString;
                }
            }
            else
            {
                switch (namingConvention)
                {
                    case ToggleSwitchNaming.OnOff:
                        return OffString;
                    case ToggleSwitchNaming.YesNo:
                        return NoString;
                }
            }

            // A naming convention other than OnOff or YesNo falls through both switches and gets
            // an empty label.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Calling this throws, so the multi-binding can only run one way.
            throw new NotImplementedException();
        }
    }
}
