namespace ZenneNor.CyleVel.i18n
{
    using System.Globalization;
    using System.Windows.Media;

    /// <summary>
    /// A language offered in the preferences, with its flag.
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// Gets or sets the culture of the language.
        /// </summary>
        public CultureInfo Info { get; set; }

        /// <summary>
        /// Gets or sets the flag image of the language.
        /// </summary>
        public ImageSource Flag { get; set; }
    }
}
