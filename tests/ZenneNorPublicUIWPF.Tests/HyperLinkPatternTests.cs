using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZenneNor.PublicUI.WPF.Utils.Parsing;

namespace ZenneNorPublicUIWPF.Tests
{
    /// <summary>
    /// The default pattern HyperLinkControlParser splits a text with: which spans become links
    /// (the WPF elements are not touched).
    /// </summary>
    public class HyperLinkPatternTests
    {
        [Theory]
        [InlineData("See <Link>docs</Link> now", new[] { "<Link>docs</Link>" })]
        [InlineData("<Link>a</Link> and <Link>b c</Link>", new[] { "<Link>a</Link>", "<Link>b c</Link>" })]
        [InlineData("<Link>a>b</Link>", new string[0])]
        public void DefaultPatternFindsTaggedSpans(string text, string[] expectedLinks)
        {
            var pattern = new HyperLinkPattern(new Uri("http://help.invalid/"));

            var links = pattern.Regex.Matches(text).Cast<Match>().Select(m => m.Value).ToArray();

            Assert.Equal(expectedLinks, links);
        }
    }
}
