/*
 * Stand-in for FeserWard Intellibox's alternate row colorizer (not served by NuGet): holds the
 * brushes for the even and odd rows of the result list.
 */
using System.Windows.Media;

namespace FeserWard.Controls
{
    /// <summary>
    /// Colours the rows of a result list alternately.
    /// </summary>
    public class IntelliboxAlternateRowColorizer
    {
        /// <summary>
        /// The background of rows 0, 2, 4, ...
        /// </summary>
        public Brush EvenRowBrush { get; set; }

        /// <summary>
        /// The background of rows 1, 3, 5, ...
        /// </summary>
        public Brush OddRowBrush { get; set; }
    }
}
