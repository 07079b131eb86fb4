/*
 * Turns a group of activity log entries into a localized header for the group's time era. The
 * converter reads the era from the group's first entry only, then maps it to a translation key. It
 * resolves the translation manager from the container on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;

#pragma warning disable 1591

namespace ZenneNor.CyleVel.UI.View.Converter
{
    public class EraToListHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var translations = IocContainer.Get<ITranslationManager>();

            // A value that is not an IEnumerable<object> yields null. The list is materialized so
            // that its first element can be taken.
            var collection = (value as IEnumerable<object>)?.ToList();
            if (collection == null)
            {
                return null;
            }

            // An empty group makes First throw. An element that is not CyleVelActivityLogData
            // fails the cast.
            var item = (CyleVelActivityLogData)collection.First();

            switch (item.ActivityEra)
            {
                case Era.NoEra:
                    // Entries without an era get an empty header instead of a translated title.
                    return "";

                case Era.Recently:
                    return translations.Translate("ActivityLog_EraRecently_Title");

                case Era.LastHour:
                    return translations.Translate("ActivityLog_EraLastHour_Title");

                case Era.Today:
                    return translations.Translate("ActivityLog_EraToday_Title");

                case Era.LastSeven:
                    return translations.Translate("ActivityLog_EraLastSevenDays_Title");

                case Era.LastThirty:
                    return translations.Translate("ActivityLog_EraLastThirtyDays_Title");

                default:
                    // Any Era value not handled above throws instead of falling back to a default
                    // header.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
