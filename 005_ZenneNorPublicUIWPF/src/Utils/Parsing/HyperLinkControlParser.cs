/*
 * Splits text into WPF inline elements. Each regex match of a HyperLinkPattern becomes a
 * Hyperlink, and the text before, between and after matches becomes plain Runs. The pattern
 * supplies the match regex, the tags to strip from the link text, the Uri and the click callback.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZenneNor.PublicUI.WPF.Utils.Parsing
{
    public class HyperLinkControlParser
    {
        public FrameworkContentElement[] ParseElements(string text, HyperLinkPattern pattern)
        {
            var elements = new List<FrameworkContentElement>();
            foreach (Match match in pattern.Regex.Matches(text))
            {
                var content = match.ToString();
                // Each pass cuts the consumed prefix off text, so this is the match's position in
                // what remains. For example, "See <Link>docs</Link> now" gives Run "See ", link
                // "docs", Run " now". A match at the very start adds an empty Run.
                var index = text.IndexOf(content);
                elements.Add(new Run(text.Substring(0, index)));
                text = text.Substring(index + content.Length);

                foreach (Regex regexToRemove in pattern.TextsToRemoveFromMatch)
                {
                    foreach (Match removeMatch in regexToRemove.Matches(content))
                    {
                        content = content.Replace(removeMatch.ToString(), "");
                    }
                }
                var link = new Hyperlink(new Run(content));
                if (pattern.OnClick != null)
                {
                    link.RequestNavigate += (e, p) => { pattern.OnClick(pattern); };
                }
                link.NavigateUri = pattern.Uri;
                elements.Add(link);
            }
            if (text.Length > 0) elements.Add(new Run(text));
            return elements.ToArray();
        }
    }
}
