/*
 * Contract for server-side settings tied to an Account. It covers quota, help link, server and API
 * versions, capability lists and flags, all refreshed through Update or UpdateAsync.
 */
using System;
using System.Threading.Tasks;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;

namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    public interface IRemoteSettings
    {
        Quota.Quota Quota { get; }

        string HelpLink { get; }

        string ServerVersion { get; }

        Version ServerVersionParsed { get; }

        Version SupportedApiVersion { get; set; }

        Version MinApiVersion { get; set; }

        /// <summary>
        /// The synchronous and Task-returning variants take the same Account argument.
        /// </summary>
        void Update(Account account);

        Task UpdateAsync(Account account);

        string[] AdditionalCapabilities { get; }

        string[] SharingCapabilities { get; }

        bool CanMultipleFolderLongPolling { get; }

        bool CanInviteGuests { get; }

        bool CanShareLinks { get; }

        bool CanInviteUsersAndGroups { get; }

        bool ErrorFree { get; set; }
    }
}
