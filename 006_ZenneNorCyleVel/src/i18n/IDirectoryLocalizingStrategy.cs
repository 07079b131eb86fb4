/*
 * Applies or removes localization on one directory; only applying reports a result.
 */
namespace ZenneNor.CyleVel.i18n
{
    public interface IDirectoryLocalizingStrategy
    {
        bool LocalizeDirectory(string path);

        void RemoveDirectoryLocalization(string path);
    }
}
