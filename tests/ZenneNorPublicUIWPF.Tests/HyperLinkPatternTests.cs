using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZenneNor.PublicUI.WPF.Utils.Parsing;

namespace ZenneNorPublicUIWPF.Tests
{
    /// <summary>
    /// The default pattern HyperLinkControlParser splits a text with: which spans become links and
    /// which text each link shows once its tags are stripped (the WPF elements are not touched).
    /// </summary>
    public class HyperLinkPatternTests
    {
        [Theory]
        [InlineData("See <Link>docs</Link> now", new[] { "docs" })]
        [InlineData("<Link>a</Link> and <Link>b c</Link>", new[] { "a", "b c" })]
        [InlineData("no link here", new string[0])]
        [InlineData("<Link>a>b</Link>", new string[0])]
        [InlineData("<Link>open", new string[0])]
        public void DefaultPatternFindsTaggedSpansAndStripsTheirTags(string text, string[] expectedLinkTexts)
        {
            var pattern = new HyperLinkPattern(new Uri("http://help.invalid/"));

            var linkTexts = pattern.Regex.Matches(text).Cast<Match>()
                .Select(m => pattern.TextsToRemoveFromMatch.Aggregate(m.Value, (s, r) => r.Replace(s, "")))
                .ToArray();

            Assert.Equal(expectedLinkTexts, linkTexts);
        }
    }
}
