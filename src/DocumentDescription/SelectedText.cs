/*
 * Highlights a text range in a document by inverting each of its on-screen rectangles. Marking and
 * unmarking both invert the same rectangles, so the second inversion restores the original look. A
 * flag makes repeated mark or unmark calls do nothing.
 */
using System;
using System.Windows;
using Fennovan.JalsaVel.Interop;


namespace Fennovan.JalsaVel.DocumentDescription
{
    public class SelectedText : IDisposable
    {
        private readonly Range m_range;
        private readonly Document m_doc;
        private readonly Rect[] m_rects;
        private bool m_isTextMarked;


        public Range Range
        {
            get { return m_range; }
        }

        public Rect[] Rectangles
        {
            get { return m_rects; }
        }


        public SelectedText(Range range, Document doc)
        {
            m_range = range;
            m_doc = doc;
            // The rectangles are fetched once here, and every later flip reuses them.
            m_rects = m_doc.GetRectangles(m_range);
        }

        public void MarkSelectedText()
        {
            if (m_isTextMarked)
            {
                return;
            }

            FlipSelectedText();
            m_isTextMarked = true;
        }

        public void UnmarkSelectedText()
        {
            if (!m_isTextMarked)
            {
                return;
            }

            FlipSelectedText();
            m_isTextMarked = false;
        }

        public void Dispose()
        {
            // Only the range is released; the document is not disposed here.
            m_range.Dispose();
        }

        private void FlipSelectedText()
        {
            foreach (Rect rect in m_rects)
            {
                m_doc.InvertRectangle(rect);
            }
        }
    }
}
