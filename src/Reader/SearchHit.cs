/*
 * Turns one found text range into a display excerpt for a search results list. The constructor
 * reads the hit's page, the text just before the hit, the hit text and the text after it. The
 * prefix walks backwards until it finds a period or reaches a length cap, and its counted length
 * is handed to the suffix walk so both parts share one length budget. GenerateContent then lays
 * these strings out in a size-capped wrapping TextBlock, with a bold grey page label and the hit
 * itself in bold, and pairs it with the hit's start location.
 */
namespace Fennovan.JalsaVel.Reader
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Fennovan.JalsaVel.DocumentDescription;
    using Fennovan.JalsaVel.Interop;

    public class SearchHit : IDisposable
    {
        private const string c_fontFamily = "Segoe UI";
        private const double c_pagePrefixFontSize = 11;
        private const double c_excerptFontSize = 14;
        /// <summary>
        /// Width and height caps on the TextBlock: a long excerpt wraps, and anything taller than
        /// 48 units is clipped rather than growing the result row.
        /// </summary>
        private const int c_textBlockMaxWidth = 310;
        private const int c_textBlockMaxHeight = 48;
        private static readonly SolidColorBrush s_pageBrush = Brushes.Gray;
        /// <summary>
        /// Trimmed only from the outer ends of the excerpt, after line breaks have already been
        /// turned into spaces.
        /// </summary>
        private static readonly char[] s_whitespaceChars = new char[] { ' ', '\t', '\n', '\r' };

        private readonly int m_page;
        private readonly string m_prefixText;
        private readonly string m_searchText;
        private readonly string m_suffixText;
        private readonly Range m_range;

        public Range Range
        {
            get { return m_range; }
        }

        public SearchHit(Range range, Document doc)
        {
            this.m_range = range;
            // The page is computed once from the hit start and later shown as m_page + 1.
            m_page = NativeCommandExecutor.Instance.GetPagePositionFromLocation(this.m_range.Beginning);

            int prefixCharCount;
            // The prefix has to be built first, because its counted length is the starting count
            // for the suffix walk.
            m_prefixText = GetPrefixExcerptText(m_range.Beginning, doc, out prefixCharCount);
            m_searchText = doc.GetText(m_range);
            m_suffixText = GetSuffixExcerptText(m_range.End, doc, prefixCharCount);
        }

        public SearchResultContent GenerateContent()
        {
            TextBlock textBlock = new TextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.MaxHeight = c_textBlockMaxHeight;
            textBlock.MaxWidth = c_textBlockMaxWidth;

            // The resource format string receives m_page + 1, so a page position of 0 is shown as
            // page 1.
            Run prefixPageRun = this.BuildFormattedRun(string.Format(App.GetString("SearchResultPageMask"), m_page + 1), c_pagePrefixFontSize);
            prefixPageRun.Foreground = s_pageBrush;
            textBlock.Inlines.Add(new Bold(prefixPageRun));
            // A separate space run keeps the bold page label apart from the excerpt text.
            textBlock.Inlines.Add(this.BuildFormattedRun(" ", c_excerptFontSize));

            textBlock.Inlines.Add(this.BuildFormattedRun(m_prefixText, c_excerptFontSize));
            textBlock.Inlines.Add(new Bold(this.BuildFormattedRun(m_searchText, c_excerptFontSize)));
            textBlock.Inlines.Add(this.BuildFormattedRun(m_suffixText, c_excerptFontSize));

            return new SearchResultContent(textBlock, m_range.Beginning);
        }

        /// <summary>
        /// Walks backwards one iterator step at a time from the hit start. It stops when a step
        /// contains a period, when 50 characters have been counted, after 100 steps, or when the
        /// location handle is zero. With a period, the excerpt starts after that step. Without one,
        /// it starts at the position recorded on the fifth or a later step, and if fewer than five
        /// steps ran, the prefix is empty. charCount returns the counted length.
        /// </summary>
        private string GetPrefixExcerptText(Location location, Document doc, out int charCount)
        {
            charCount = 0;
            int previousCharCount = 0;
            Location currentLocation = new Location(location);
            Location lastSentenceStartingLocation = null;
            Location lastValidLocation = null;
            using (ContentIterator iter = new ContentIterator(doc.GetContentIterator(location)))
            {
                for (int countChange = 0; charCount < 50 && countChange < 100 && (IntPtr)currentLocation != IntPtr.Zero; countChange++)
                {
                    NativeCommandExecutor.Instance.MoveIteratorToPrevious(iter);
                    Location locationOnIterator = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iter));
                    Range range = new Range(locationOnIterator, currentLocation);
                    string text = doc.GetText(range);
                    // Null text ends the walk at the current position.
                    if (text == null)
                    {
                        break;
                    }

                    if (text.Contains("."))
                    {
                        // currentLocation is still the end of the step that held the period, so
                        // that whole step is left out. A period in the very first step leaves the
                        // count at 0 and gives an empty prefix.
                        lastSentenceStartingLocation = currentLocation;
                        break;
                    }
                    else
                    {
                        charCount += text.Length;
                        // The old position is released as soon as the walk moves past it.
                        currentLocation.Dispose();
                        currentLocation = locationOnIterator;
                    }

                    // Fallback positions are only recorded from the fifth step on (countChange 4),
                    // so a walk that stops earlier without a period yields no prefix.
                    if (countChange >= 4)
                    {
                        lastValidLocation = currentLocation;
                        previousCharCount = charCount;
                    }
                }
            }

            // A period start keeps the full count. Otherwise the last recorded fallback is used
            // with the count it had when recorded, and with neither the count is zeroed so an
            // empty string is returned.
            Location lastLocationOfCutText = null;
            if (lastSentenceStartingLocation != null)
            {
                lastLocationOfCutText = lastSentenceStartingLocation;
            }
            else if (lastValidLocation != null)
            {
                lastLocationOfCutText = lastValidLocation;
                charCount = previousCharCount;
            }
            else 
            {
                charCount = 0;
            }

            if (charCount > 0)
            {
                Range range = new Range(lastLocationOfCutText, location);
                string finalText = this.RemoveWhiteSpacesFromExcerpt(doc.GetText(range));
                finalText = finalText.TrimStart(s_whitespaceChars);

                // Drops a leading clause mark and its space left over from the cut, so ", and
                // then" becomes "and then". This happens only for these five marks and only when a
                // space follows.
                if (finalText.Length >= 2)
                {
                    char leadingChar = finalText[0];
                    char leadingNextChar = finalText[1];
                    if (leadingNextChar == ' ' &&
                        (leadingChar == ',' || leadingChar == ';' || leadingChar == '"' || leadingChar == '’' || leadingChar == '”'))
                    {
                        finalText = finalText.Substring(2);
                    }
                }

                return finalText;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks forward from the hit end in iterator steps, starting from the prefix count. It
        /// stops at 200 characters in total, after 100 steps, at a zero location handle, or on null
        /// text. For example, a 40-character prefix leaves about 160 characters for the suffix.
        /// Counts are taken per step, so the last step can overshoot.
        /// </summary>
        private string GetSuffixExcerptText(Location location, Document doc, int charCount)
        {
            Location currentLocation = new Location(location);
            Location lastLocation = null;
            using (ContentIterator iter = new ContentIterator(doc.GetContentIterator(location)))
            {
                // The increment clause moves currentLocation to the location just read, so after a
                // normal exit it is the furthest position reached.
                for (int countChange = 0; charCount < 200 && countChange < 100 && (IntPtr)currentLocation != IntPtr.Zero; countChange++, currentLocation = lastLocation)
                {
                    NativeCommandExecutor.Instance.MoveIteratorToNext(iter);
                    lastLocation = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iter));
                    Range range = new Range(currentLocation, lastLocation);
                    string text = doc.GetText(range);
                    if (text == null)
                    {
                        // On a break, currentLocation still holds the last good position, which
                        // the final range below uses.
                        break;
                    }

                    charCount += text.Length;
                    currentLocation.Dispose();
                }
            }

            Range searchRange = new Range(location, currentLocation);
            string finalText = this.RemoveWhiteSpacesFromExcerpt(doc.GetText(searchRange));
            return finalText.TrimEnd(s_whitespaceChars);
        }

        /// <summary>
        /// Turns CR and LF into spaces and then halves runs of spaces in two passes, so runs of up
        /// to four spaces end as one. For example, a CR LF pair becomes two spaces and then one.
        /// </summary>
        private string RemoveWhiteSpacesFromExcerpt(string excerpt)
        {
            StringBuilder outputString = new StringBuilder(excerpt);
            outputString.Replace("\n", " ");
            outputString.Replace("\r", " ");
            outputString.Replace("  ", " ");
            outputString.Replace("  ", " ");
            return outputString.ToString();
        }

        private Run BuildFormattedRun(string text, double fontSize)
        {
            // Every run gets the same font family, so the page label and the excerpt differ only
            // in size, weight and colour.
            return new Run(text) { FontFamily = new FontFamily(c_fontFamily), FontSize = fontSize };
        }

        public void Dispose()
        {
        }
    }
}
