/*
 * Represents a document span as a pair of Location handles that it owns and disposes. It also
 * holds an optional highlight type and index, which are set after construction. IsValid needs both
 * ends, and IsFull also needs both optional values.
 */
using System;


namespace Fennovan.JalsaVel.Interop
{
    public class Range : IDisposable
    {
        private Location m_beginning;
        private readonly Location m_end;
        private HighlightType? m_highlightType;
        private int? m_index;


        public Location Beginning
        {
            get { return m_beginning; }
        }

        public Location End
        {
            get { return m_end; }
        }

        public HighlightType HighlightType
        {
            // Reading this before a value is set throws InvalidOperationException from the empty
            // nullable, so check IsFull first. Index behaves the same way.
            get { return m_highlightType.Value; }
            set { m_highlightType = value; }
        }

        public int Index
        {
            get { return m_index.Value; }
            set { m_index = value; }
        }

        public bool IsValid { get { return null != Beginning && null != End; } }

        public bool IsFull { get { return IsValid && m_highlightType.HasValue && m_index.HasValue; } }

        public Range(Location beginning, Location end)
        {
            m_beginning = beginning;
            m_end = end;
        }

        /// <summary>
        /// Releases the previous beginning, if any, before taking ownership of the new one.
        /// </summary>
        public void ResetBeginning(Location beginning)
        {
            if (null != m_beginning)
            {
                m_beginning.Dispose();
            }
            m_beginning = beginning;
        }

        public override string ToString()
        {
            // Both ends must be non-null here, so callers check IsValid first.
            return Beginning.ToString() + " : " + End.ToString();
        }

        public void Dispose()
        {
            // Each owned end is disposed, which releases its native reference; null ends are
            // skipped.
            if (null != m_beginning)
            {
                m_beginning.Dispose();
            }
            if (null != m_end)
            {
                m_end.Dispose();
            }
        }
    }

}
