/*
 * Registers a SQLite collation named NOCASE that compares text ignoring case, using the culture
 * given to Initialize; until Initialize runs, string.Compare uses the current culture.
 */
using System.Data.SQLite;
using System.Globalization;


namespace ZenneNor.CyleVel.DAL.SqLite
{
	[SQLiteFunction(FuncType = FunctionType.Collation, Name = "NOCASE")]
    public class SqLiteCaseInsensitiveCollation : SQLiteFunction
    {
        private static CultureInfo cultureInfo;

        public static void Initialize(CultureInfo cultureInfoToUse)
        {
            cultureInfo = cultureInfoToUse;
        }

        public override int Compare(string x, string y)
        {
            return string.Compare(x, y, cultureInfo, CompareOptions.IgnoreCase);
        }
    }
}
