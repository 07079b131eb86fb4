/*
 * Describes a link for HyperLinkControlParser. By default it matches <Link>…</Link> spans whose
 * text contains no '>', strips both tags from the shown text, and links to the given Uri.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZenneNor.PublicUI.WPF.Utils.Parsing
{
    public class HyperLinkPattern
    {
        public HyperLinkPattern(Uri uri)
        {
            Uri = uri;
            Regex = new Regex("<Link>[^>]*</Link>");
            TextsToRemoveFromMatch = new List<Regex> { new Regex("<Link>"), new Regex("</Link>") };
        }

        public List<Regex> TextsToRemoveFromMatch { get; set; }
        public Regex Regex { get; set; }
        public Uri Uri { get; set; }
        public Action<HyperLinkPattern> OnClick { get; set; }
    }
}
