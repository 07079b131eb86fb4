/*
 * Measures text as Tahoma bold at size 16, and shortens strings that are too wide by cutting
 * characters from the middle and joining the halves with an ellipsis.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class VMTools
    {
        public static Size MeasureString(this string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Tahoma"),
                FontStyles.Normal, FontWeights.Bold,
                FontStretches.Normal),
                16,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        public static string ShortenString(this string input, int maxWidth)
        {
            var delimiterWidth = MeasureString("...").Width;
            // The midpoint rounds down. For "abcde" the halves are "ab" and "cde", so
            // appendToFirst starts false and the first cut takes "c", giving "ab…de", then "a…de".
            var middleIndex = (int)(input.Length / 2.0f);

            var firstString = input.Substring(0, middleIndex);
            var secondString = input.Substring(middleIndex, input.Length - middleIndex);

            var appendToFirst = firstString.Length >= secondString.Length;

            var output = input;

            // Each pass drops one character, alternating between the end of the first half and the
            // start of the second, then remeasures; input that already fits is returned unchanged.
            while (MeasureString(output).Width > maxWidth && firstString.Length + secondString.Length > 0)
            {
                if ((appendToFirst && firstString.Length > 0) || secondString.Length == 0)
                {
                    appendToFirst = false;
                    firstString = firstString.Remove(firstString.Length - 1);
                }
                else
                {
                    appendToFirst = true;
                    secondString = secondString.Remove(0, 1);
                }
                output = string.Format("{0}{1}{2}", firstString, "…", secondString);
            }

            return output;
        }
    }
}
