/*
 * Finds the release-notes HTML for the current UI language under InstallDir\WhatsNew, falling back
 * to English, and returns an empty string when no usable file exists.
 */
using System;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.WhatsNew
{
    public static class WhatsNewHelper
    {
        public static string GetWhatsNewFile()
        {
            var language = IocContainer.Get<ITranslationManager>().CurrentLanguage.TwoLetterISOLanguageName;

            var whatsNewDirectory = GetWhatsNewDirectory();
            var whatsNewFile = Path.Combine(whatsNewDirectory,
                string.Format("whatsnew_{0}.html", language));

            // E.g. language de looks for whatsnew_de.html; only a missing file triggers the
            // fallback to whatsnew_en.html, so an empty whatsnew_de.html returns an empty string
            // without trying English.
            if (!File.Exists(whatsNewFile))
            {
                whatsNewFile = Path.Combine(whatsNewDirectory, "whatsnew_en.html");
                if (File.Exists(whatsNewFile))
                {
                    var fi = new FileInfo(whatsNewFile);
                    if (fi.Length > 0)
                    {
                        return whatsNewFile;
                    }
                }
            }
            else
            {
                var fi = new FileInfo(whatsNewFile);
                if (fi.Length > 0)
                {
                    return whatsNewFile;
                }
            }
            return string.Empty;
        }

        private static string GetWhatsNewDirectory()
        {
            var whatsNewDirectory = Path.Combine(IocContainer.Get<IConfiguration>().InstallDir, "WhatsNew");
            // Path.Combine adds no trailing separator, so one is appended here.
            if (!whatsNewDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())) whatsNewDirectory += Path.DirectorySeparatorChar;
            return whatsNewDirectory;
        }
    }
}
