/*
 * Edits the settings of one share link: when it expires and the password that protects it. Save
 * writes them into the link and closes with a ShareLinkEventArgs that tells whether anything
 * changed; Close leaves the link as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ZenneNor.CyleVel.Core.Util.EventArgs;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class SharingSettingsViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// The expiry choices after the first ("keep as it is"): never, then the given spans from
        /// today.
        /// </summary>
        private static readonly Func<DateTime, DateTime>[] ExpirySpans =
        {
            d => d.AddDays(1),
            d => d.AddDays(7),
            d => d.AddMonths(1),
            d => d.AddMonths(3),
            d => d.AddMonths(6),
            d => d.AddYears(1),
        };

        private readonly InviteListEntry shareLink;
        private int selectedExpiryIndex;
        private string password;
        private bool hasPassword;
        private ICommand saveCommand;

        public SharingSettingsViewModel(InviteListEntry shareLink, string title)
        {
            this.shareLink = shareLink;
            Title = title;
            var translationManager = IocContainer.Get<ITranslationManager>();
            ExpiryOptions = new List<string>
            {
                shareLink.ExpiryDate == default(DateTime)
                    ? translationManager.Translate("SharingSettings_Expiry_Never").ToString()
                    : shareLink.ExpiryDate.ToLocalTime().ToShortDateString(),
                translationManager.Translate("SharingSettings_Expiry_Never").ToString(),
                translationManager.Translate("SharingSettings_Expiry_OneDay").ToString(),
                translationManager.Translate("SharingSettings_Expiry_OneWeek").ToString(),
                translationManager.Translate("SharingSettings_Expiry_OneMonth").ToString(),
                translationManager.Translate("SharingSettings_Expiry_ThreeMonths").ToString(),
                translationManager.Translate("SharingSettings_Expiry_SixMonths").ToString(),
                translationManager.Translate("SharingSettings_Expiry_OneYear").ToString(),
            };
            password = shareLink.Password;
            hasPassword = !string.IsNullOrEmpty(shareLink.Password);
        }

        /// <summary>
        /// The expiry choices: the link's current expiry, never, and spans from today.
        /// </summary>
        public List<string> ExpiryOptions { get; private set; }

        /// <summary>
        /// The chosen expiry; 0 keeps the current one.
        /// </summary>
        public int SelectedExpiryIndex
        {
            get { return selectedExpiryIndex; }
            set
            {
                selectedExpiryIndex = value;
                OnPropertyChanged(nameof(SelectedExpiryIndex));
            }
        }

        /// <summary>
        /// Whether the link is protected by a password.
        /// </summary>
        public bool HasPassword
        {
            get { return hasPassword; }
            set
            {
                hasPassword = value;
                OnPropertyChanged(nameof(HasPassword));
            }
        }

        /// <summary>
        /// The link's password.
        /// </summary>
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Writes the chosen settings into the link and closes.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new RelayCommand(x => Save())); }
        }

        private void Save()
        {
            var changed = false;
            if (SelectedExpiryIndex > 0)
            {
                var expiry = SelectedExpiryIndex == 1
                    ? default(DateTime)
                    : ExpirySpans[SelectedExpiryIndex - 2](DateTime.Today).ToUniversalTime();
                changed |= expiry != shareLink.ExpiryDate;
                shareLink.ExpiryDate = expiry;
            }

            var newPassword = HasPassword ? Password : null;
            if (newPassword != shareLink.Password && !(string.IsNullOrEmpty(newPassword) && string.IsNullOrEmpty(shareLink.Password)))
            {
                shareLink.Password = newPassword;
                changed = true;
            }

            OnRequestClosing(new ShareLinkEventArgs(shareLink, changed));
        }
    }
}
