using System;
using System.Globalization;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Finds the word at a location by walking a content iterator. The walk first goes in the
    /// given direction to the word end on that side (the break location), then back across the
    /// whole word to its other end. Diff is the number of characters from the location to the
    /// break location.
    /// </summary>
    public class WordSelection : IDisposable
    {
        /// <summary>
        /// Bounds each walk, so text with no word break still ends it.
        /// </summary>
        private const int c_maxSteps = 100;

        private readonly Document m_doc;
        private readonly bool m_forward;
        private Location m_breakLocation;
        private Location m_otherEndLocation;
        private int m_diff;

        /// <summary>
        /// False when the location was not next to any word character.
        /// </summary>
        public bool IsValid
        {
            get { return m_breakLocation != null && m_otherEndLocation != null; }
        }

        public int Diff
        {
            get { return m_diff; }
        }

        private Location Beginning
        {
            get { return m_forward ? m_otherEndLocation : m_breakLocation; }
        }

        private Location End
        {
            get { return m_forward ? m_breakLocation : m_otherEndLocation; }
        }

        public WordSelection(Document doc, Location location, bool forward)
        {
            m_doc = doc;
            m_forward = forward;

            m_breakLocation = FindWordEnd(location, forward, out m_diff);
            if (m_breakLocation == null)
            {
                return;
            }

            int wordLength;
            m_otherEndLocation = FindWordEnd(m_breakLocation, !forward, out wordLength);

            // An empty word means the location sits between two non-word characters.
            if (m_otherEndLocation != null && wordLength == 0)
            {
                m_otherEndLocation.Dispose();
                m_otherEndLocation = null;
            }
        }

        /// <summary>
        /// True when both selections cover the same word.
        /// </summary>
        public bool PointsToSameLocations(WordSelection other)
        {
            return NativeCommandExecutor.Instance.CompareLocations(Beginning, other.Beginning) == 0 &&
                   NativeCommandExecutor.Instance.CompareLocations(End, other.End) == 0;
        }

        /// <summary>
        /// Returns a new range over the word with its own location references; the caller owns
        /// it.
        /// </summary>
        public Range GetRange()
        {
            return new Range(new Location(Beginning), new Location(End));
        }

        public void Dispose()
        {
            if (m_breakLocation != null)
            {
                m_breakLocation.Dispose();
            }
            if (m_otherEndLocation != null)
            {
                m_otherEndLocation.Dispose();
            }
        }

        /// <summary>
        /// Walks from the location while each iterator step is made of word characters, and
        /// returns where the walk stopped (a new reference), counting the characters passed.
        /// Returns null when no iterator can be had at the location.
        /// </summary>
        private Location FindWordEnd(Location location, bool forward, out int characterCount)
        {
            characterCount = 0;

            using (ContentIterator iter = new ContentIterator(m_doc.GetContentIterator(location)))
            {
                if (!iter.IsValid)
                {
                    return null;
                }

                Location currentLocation = new Location(location);
                for (int step = 0; step < c_maxSteps; step++)
                {
                    if (forward)
                    {
                        NativeCommandExecutor.Instance.MoveIteratorToNext(iter);
                    }
                    else
                    {
                        NativeCommandExecutor.Instance.MoveIteratorToPrevious(iter);
                    }

                    IntPtr nextLocationPtr = NativeCommandExecutor.Instance.GetLocationOnIterator(iter);
                    if (nextLocationPtr == IntPtr.Zero)
                    {
                        break;
                    }

                    Location nextLocation = new Location(nextLocationPtr);

                    // The iterator stays put at either end of the text.
                    if (NativeCommandExecutor.Instance.CompareLocations(currentLocation, nextLocation) == 0)
                    {
                        nextLocation.Dispose();
                        break;
                    }

                    // The range only lends its ends to GetText, so it is not disposed.
                    string text = forward
                                      ? m_doc.GetText(new Range(currentLocation, nextLocation))
                                      : m_doc.GetText(new Range(nextLocation, currentLocation));
                    if (!IsWordText(text))
                    {
                        nextLocation.Dispose();
                        break;
                    }

                    characterCount += text.Length;
                    currentLocation.Dispose();
                    currentLocation = nextLocation;
                }

                return currentLocation;
            }
        }

        private static bool IsWordText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (char c in text)
            {
                if (!IsWordCharacter(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Letters and digits, plus the combining marks and format characters (such as soft
        /// hyphens) that sit inside words.
        /// </summary>
        private static bool IsWordCharacter(char c)
        {
            if (char.IsLetterOrDigit(c))
            {
                return true;
            }

            UnicodeCategory category = char.GetUnicodeCategory(c);
            return category == UnicodeCategory.NonSpacingMark ||
                   category == UnicodeCategory.SpacingCombiningMark ||
                   category == UnicodeCategory.Format;
        }
    }
}
