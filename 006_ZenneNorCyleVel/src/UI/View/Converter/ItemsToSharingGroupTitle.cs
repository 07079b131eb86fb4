/*
 * Produces a sharing group header. An integer becomes a count in parentheses. A collection of
 * invite entries becomes a localized title, chosen by whether its first entry is a new invite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.View.Helper;

namespace ZenneNor.CyleVel.UI.View.Converter
{
    public class ItemsToSharingGroupTitle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            switch (value)
            {
                // For example, 3 is shown as "(3)". This case is matched before the collection
                // branch, so an integer never reaches the translation lookup.
                case int amount:
                    return $"({amount})";
                default:
                    {
                        var translations = IocContainer.Get<ITranslationManager>();

                        // A value that is neither an int nor an IEnumerable<object> yields an
                        // empty string.
                        var collection = (value as IEnumerable<object>)?.ToList();
                        if (collection == null)
                        {
                            return "";
                        }

                        // The first entry decides the title for the whole group. An empty
                        // collection makes First throw.
                        var item = (InviteListEntry)collection.First();

                        if (item.IsNewInvite)
                        {
                            return translations.Translate("Sharing_New_Group_Header").ToString();
                        }
                        else
                        {
                            return translations.Translate("Sharing_InvitedPeople_Text").ToString();
                        }
                    }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
