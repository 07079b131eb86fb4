/*
 * Adds an extension that cuts long text down to maxLenght characters while keeping a short tail.
 */
namespace ZenneNor.CyleVel.Core.Util.String
{
    using System;

    public static class StringShortener
    {
        public static string Shorten(this string text, int maxLenght = 30, int tailLength = 3)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (text.Length > maxLenght)
                {
                    bool hasTail = tailLength > 0;
                    // Example: 40 characters, max 30, tail 3 gives 24 front characters, "..." and
                    // the last 3, exactly 30. maxLenght must cover the tail plus three.
                    var maxFilenameLenght = hasTail ? maxLenght - tailLength - "...".Length : maxLenght - "...".Length;
                    var frontName = text.Substring(0, maxFilenameLenght);
                    var tailName = !hasTail ? string.Empty : text.Substring(text.Length - tailLength);
                    text = frontName + "..." + tailName;
                }
            }

            return text;
        }
    }
}
