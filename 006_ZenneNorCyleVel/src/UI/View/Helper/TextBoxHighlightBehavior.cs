/*
 * Renders a string inside a TextBlock as a sequence of Runs in which every case-insensitive
 * occurrence of a search term gets its own background, weight, style and foreground, while the
 * rest of the text uses the normal weight, style and foreground. Nine attached properties hold the
 * text, the term and the styling, and all of them share one change callback. Setting any of them
 * on a TextBlock therefore discards its current content and rebuilds it from the current values of
 * all nine. The rebuild splits the text around the term with a regular expression and emits one
 * Run per piece, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public static class TextBoxHighlightBehavior
    {

        /// <summary>
        /// These accessor pairs follow the form attached properties expect, so XAML can set and
        /// bind these values on any FrameworkElement; only a TextBlock reacts to them.
        /// </summary>
        public static string GetText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(TextProperty);
        }

        public static void SetText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(TextProperty, value);
        }

        public static string GetHighlightText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(HighlightTextProperty);
        }

        public static void SetHighlightText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(HighlightTextProperty, value);
        }

        public static Brush GetBackgroundHighlightText(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(BackgroundHighlightTextProperty);
        }

        public static void SetBackgroundHighlightText(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(BackgroundHighlightTextProperty, value);
        }

        public static FontWeight GetFontWeightHighlightText(FrameworkElement frameworkElement)
        {
            return (FontWeight)frameworkElement.GetValue(FontWeightHighlightTextProperty);
        }

        public static void SetFontWeightHighlightText(FrameworkElement frameworkElement, FontWeight value)
        {
            frameworkElement.SetValue(FontWeightHighlightTextProperty, value);
        }

        public static FontWeight GetFontWeightNormalText(FrameworkElement frameworkElement)
        {
            return (FontWeight)frameworkElement.GetValue(FontWeightNormalTextProperty);
        }

        public static void SetFontWeightNormalText(FrameworkElement frameworkElement, FontWeight value)
        {
            frameworkElement.SetValue(FontWeightNormalTextProperty, value);
        }

        public static FontStyle GetFontStyleHighlightText(FrameworkElement frameworkElement)
        {
            return (FontStyle)frameworkElement.GetValue(FontStyleHighlightTextProperty);
        }

        public static void SetFontStyleHighlightText(FrameworkElement frameworkElement, FontStyle value)
        {
            frameworkElement.SetValue(FontStyleHighlightTextProperty, value);
        }

        public static FontStyle GetFontStyleNormalText(FrameworkElement frameworkElement)
        {
            return (FontStyle)frameworkElement.GetValue(FontStyleNormalTextProperty);
        }

        public static void SetFontStyleNormalText(FrameworkElement frameworkElement, FontStyle value)
        {
            frameworkElement.SetValue(FontStyleNormalTextProperty, value);
        }

        public static Brush GetForegroundHighlightText(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(ForegroundHighlightTextProperty);
        }

        public static void SetForegroundHighlightText(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(ForegroundHighlightTextProperty, value);
        }

        public static Brush GetForegroundNormalText(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(ForegroundNormalTextProperty);
        }

        public static void SetForegroundNormalText(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(ForegroundNormalTextProperty, value);
        }

        /// <summary>
        /// Each registration names OnTextChanged, so a change to any of the nine values triggers a
        /// full rebuild. Text and HighlightText both default to an empty string, which renders
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
               "Text", typeof(string), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata("", OnTextChanged));

        public static readonly DependencyProperty HighlightTextProperty = DependencyProperty.RegisterAttached(
            "HighlightText", typeof(string), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata("", OnTextChanged));

        /// <summary>
        /// The defaults are a transparent highlight background, bold highlighted text, normal style
        /// for both kinds of text and a black foreground for both, so a match differs from the rest
        /// only by weight until more is set.
        /// </summary>
        public static readonly DependencyProperty BackgroundHighlightTextProperty = DependencyProperty.RegisterAttached(
            "BackgroundHighlightText", typeof(Brush), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), OnTextChanged));

        public static readonly DependencyProperty FontWeightHighlightTextProperty = DependencyProperty.RegisterAttached(
            "FontWeightHighlightText", typeof(FontWeight), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(FontWeights.Bold, OnTextChanged));

        public static readonly DependencyProperty FontWeightNormalTextProperty = DependencyProperty.RegisterAttached(
            "FontWeightNormalText", typeof(FontWeight), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(FontWeights.Normal, OnTextChanged));

        public static readonly DependencyProperty FontStyleHighlightTextProperty = DependencyProperty.RegisterAttached(
            "FontStyleHighlightText", typeof(FontStyle), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(FontStyles.Normal, OnTextChanged));

        public static readonly DependencyProperty FontStyleNormalTextProperty = DependencyProperty.RegisterAttached(
            "FontStyleNormalText", typeof(FontStyle), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(FontStyles.Normal, OnTextChanged));

        public static readonly DependencyProperty ForegroundHighlightTextProperty = DependencyProperty.RegisterAttached(
            "ForegroundHighlightText", typeof(Brush), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black), OnTextChanged));

        public static readonly DependencyProperty ForegroundNormalTextProperty = DependencyProperty.RegisterAttached(
            "ForegroundNormalText", typeof(Brush), typeof(TextBoxHighlightBehavior), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black), OnTextChanged));

        /// <summary>
        /// Elements other than TextBlock are ignored. The values are read back from the element
        /// rather than taken from the event arguments, because the rebuild needs all nine and only
        /// one of them changed.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBlock textBlock)
            {
                SetTextBlockTextAndHighlightTerm(
                    textBlock: textBlock,
                    text: GetText(textBlock),
                    termToBeHighlighted: GetHighlightText(textBlock),
                    highlightBackground: GetBackgroundHighlightText(textBlock),
                    highlightFontWeight: GetFontWeightHighlightText(textBlock),
                    normalFontweight: GetFontWeightNormalText(textBlock),
                    highlightFontStyle: GetFontStyleHighlightText(textBlock),
                    normalFontStyle: GetFontStyleNormalText(textBlock),
                    foregroundHighlight: GetForegroundHighlightText(textBlock),
                    foregroundNormal: GetForegroundNormalText(textBlock))
                ;
            }
        }

        private static void SetTextBlockTextAndHighlightTerm(
            TextBlock textBlock,
            string text,
            string termToBeHighlighted,
            Brush highlightBackground,
            FontWeight highlightFontWeight,
            FontWeight normalFontweight,
            FontStyle highlightFontStyle,
            FontStyle normalFontStyle,
            Brush foregroundHighlight,
            Brush foregroundNormal)
        {
            // Assigning Text replaces the TextBlock's inline content, which drops the Runs from
            // the previous rebuild before new ones are added; without this, each change would
            // append another copy of the text.
            textBlock.Text = string.Empty;
            // Only an empty string stops here: TextIsEmpty yields false for null, and a null text
            // goes on to the split, which returns a single empty piece.
            if (TextIsEmpty(text))
            {
                return;
            }
            // When the term does not occur, the whole text becomes one normal Run and the regular
            // expression never runs. The check lower-cases both sides, so "Report" counts as
            // containing "REP". An empty term is contained in every string, so it never takes this
            // shortcut.
            if (TextIsNotContainingTermToBeHighlighted(text, termToBeHighlighted))
            {
                AddPartToTextBlock(
                    textBlock,
                    text,
                    normalFontweight,
                    normalFontStyle,
                    foregroundNormal);
                return;
            }
            // Example: the text "Report.docx" with the term "rep" splits into "Rep" and
            // "ort.docx". The first piece matches the term ignoring case and becomes a highlighted
            // Run that keeps its original casing; the second becomes a normal Run.
            foreach (var part in SplitTextIntoTermAndNotTermParts(text, termToBeHighlighted))
            {
                AddPartToTextBlockAndHighlightIfNecessary(
                    textBlock,
                    termToBeHighlighted,
                    part,
                    highlightBackground,
                    highlightFontWeight,
                    normalFontweight,
                    highlightFontStyle,
                    normalFontStyle,
                    foregroundHighlight,
                    foregroundNormal);
            }
        }

        /// <summary>
        /// The comparison goes through the null-conditional operator, so null gives null, which is
        /// not equal to zero, and the method returns false.
        /// </summary>
        private static bool TextIsEmpty(string text)
        {
            return text?.Length == 0;
        }

        /// <summary>
        /// Returns true only for a non-null text that lacks the term; a null text makes the
        /// comparison null, so the result is false. Lower-casing uses the current culture.
        /// </summary>
        private static bool TextIsNotContainingTermToBeHighlighted(string text, string termToBeHighlighted)
        {
            return text != null && (termToBeHighlighted == null || !text.ToLower().Contains(termToBeHighlighted.ToLower()));
        }

        private static void AddPartToTextBlockAndHighlightIfNecessary(
            TextBlock textBlock,
            string termToBeHighlighted,
            string textPart,
            Brush highlightBackground,
            FontWeight highlightFontWeight,
            FontWeight normaFontWeight,
            FontStyle highlightFontStyle,
            FontStyle normalFontStyle,
            Brush foregroundHighlight,
            Brush foregroundNormal)
        {
            // A piece is highlighted only when it equals the whole term, ignoring case under the
            // current culture; the split puts every match into a piece of its own.
            if (string.Equals(textPart, termToBeHighlighted, StringComparison.CurrentCultureIgnoreCase))
            {
                AddHighlightedPartToTextBlock(
                    textBlock,
                    textPart,
                    highlightBackground,
                    highlightFontWeight,
                    highlightFontStyle,
                    foregroundHighlight);
                return;
            }
            AddPartToTextBlock(
                textBlock,
                textPart,
                normaFontWeight,
                normalFontStyle,
                foregroundNormal);
        }

        /// <summary>
        /// Normal pieces get no Background, so the TextBlock's own background shows behind them.
        /// </summary>
        private static void AddPartToTextBlock(TextBlock textBlock, string part, FontWeight fontWeight, FontStyle fontStyle, Brush color)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part,
                FontWeight = fontWeight,
                FontStyle = fontStyle,
                Foreground = color
            });
        }

        /// <summary>
        /// This differs from AddPartToTextBlock only in setting Background on the Run.
        /// </summary>
        private static void AddHighlightedPartToTextBlock(
            TextBlock textBlock,
            string part,
            Brush highlightBackground,
            FontWeight fontWeight,
            FontStyle fontStyle,
            Brush color)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part,
                FontWeight = fontWeight, 
                Background = highlightBackground,
                FontStyle = fontStyle, 
                Foreground = color
            });
        }

        /// <summary>
        /// Wrapping the escaped term in a capturing group makes Regex.Split keep each match as its
        /// own element between the surrounding pieces, and Regex.Escape makes characters such as
        /// '.' or '*' in the term match literally. Split yields an empty string where a match sits
        /// at either end or where two matches touch: "abab" with "ab" gives "", "ab", "", "ab", "".
        /// The filter removes these, so only real pieces become Runs.
        /// </summary>
        public static List<string> SplitTextIntoTermAndNotTermParts(string text, string term)
        {
            // Null or empty text returns one empty piece rather than an empty list, so the caller
            // still adds one empty Run.
            if (string.IsNullOrEmpty(text))
                return new List<string> { string.Empty };

            return Regex
                .Split(text, "(" + Regex.Escape(term) + ")", RegexOptions.IgnoreCase)
                .Where(p => p != string.Empty)
                .ToList();
        }
    }
}
