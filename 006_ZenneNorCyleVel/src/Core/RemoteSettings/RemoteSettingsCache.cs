/*
 * Keeps one IRemoteSettings per account Id in a static dictionary guarded by a single lock.
 * GetSettings and GetSettingsAsync return the cached entry, or create, update and store a new one.
 * GetUpdatedRemoteSettingsAsync always fetches anew and replaces the entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal static class RemoteSettingsCache
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<string, IRemoteSettings> settings = new Dictionary<string, IRemoteSettings>();

        public static IRemoteSettings GetSettings(Account account)
        {
            lock (locker)
            {
                if (settings.ContainsKey(account.Id))
                {
                    return settings[account.Id];
                }

                var ret = IocContainer.Get<IRemoteSettings>();
                // The update runs while the lock is held, so concurrent callers for any account
                // wait until it finishes. If Update throws, nothing is cached.
                ret.Update(account);
                settings.Add(account.Id, ret);
                return ret;
            }
        }

        public static async Task<IRemoteSettings> GetSettingsAsync(Account account)
        {
            IRemoteSettings ret;

            lock (locker)
            {
                if (settings.ContainsKey(account.Id))
                {
                    return settings[account.Id];
                }

                ret = IocContainer.Get<IRemoteSettings>();
            }

            // The lock cannot span an await, so two callers may update in parallel. The re-check
            // below keeps whichever instance was stored first and discards the other.
            await ret.UpdateAsync(account);

            lock (locker)
            {
                if (settings.ContainsKey(account.Id))
                {
                    return settings[account.Id];
                }

                settings.Add(account.Id, ret);
                return ret;
            }
        }

        public static async Task<IRemoteSettings> GetUpdatedRemoteSettingsAsync(Account account)
        {
            var ret = IocContainer.Get<IRemoteSettings>();
            await Task.Run(() => ret.UpdateAsync(account));
            lock (locker)
            {
                // Replaces any existing entry; callers still holding the old instance keep its
                // earlier values.
                if (settings.ContainsKey(account.Id))
                {
                    settings[account.Id] = ret;
                }
                else
                {
                    settings.Add(account.Id, ret);
                }

                return ret;
            }
        }
    }
}
