/*
 * Runs an incremental text search over one document, keeping the hits found and tracking at most
 * one highlighted hit. FindMoreHits fetches hits in chunks of up to 25, moving the remaining
 * search range past each hit, and sets a flag once the search reaches the end. Results, locations
 * and highlighting all work by index on the hits found so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennovan.JalsaVel.Reader
{
    using Fennovan.JalsaVel.DocumentDescription;
    using Fennovan.JalsaVel.Interop;

    public class SearchQuery : IDisposable
    {
        private const int c_hitChunkSize = 25;
        private readonly string m_searchQuery;
        private readonly Document m_doc;
        private readonly List<SearchHit> m_searchHits;
        private int m_currentHighlightedResult;
        /// <summary>
        /// The range still to be searched: its beginning moves past each hit, while its end stays
        /// at the book's end.
        /// </summary>
        private Range m_currentSearchRange;
        private bool m_wasBookFullySearched;

        public SearchResultContent[] Results
        {
            // New TextBlocks are built on every read, so each access yields fresh UI elements.
            get { return this.m_searchHits.Select(h => h.GenerateContent()).ToArray(); }
        }

        public bool NoHits
        {
            get { return this.m_searchHits.Count <= 0; }
        }

        public bool WasBookFullySearched
        {
            get { return this.m_wasBookFullySearched; }
        }

        public SearchQuery(string searchQuery, Document doc)
        {
            this.m_searchQuery = searchQuery;
            this.m_doc = doc;
            this.m_searchHits = new List<SearchHit>();
            this.m_currentSearchRange = this.m_doc.GetFullBookRange();
            this.m_wasBookFullySearched = false;
            // -1 means no hit is highlighted.
            this.m_currentHighlightedResult = -1;
        }

        public void FindMoreHits()
        {
            for (int hitsFound = 0; hitsFound < c_hitChunkSize; hitsFound++)
            {
                Range foundRange = m_doc.FindText(m_currentSearchRange.Beginning, m_currentSearchRange.End, m_searchQuery);
                // A null result means nothing matching remains between the current range start and
                // the book end.
                if (foundRange == null)
                {
                    // Search until end of doc
                    m_wasBookFullySearched = true;
                    return;
                }

                // A hit whose excerpt cannot be built is dropped. The range still advances below,
                // so the search does not stall on that hit.
                try
                {
                    m_searchHits.Add(new SearchHit(foundRange, m_doc));
                }
                catch (Exception)
                {
                }

                // The next FindText starts at this hit's end, so overlapping matches are not
                // reported.
                m_currentSearchRange.ResetBeginning(new Location(foundRange.End));
            }
        }

        public Location GetResultLocation(int i)
        {
            return m_searchHits[i].Range.Beginning;
        }

        public void HighlightResult(int i)
        {
            // Clearing the previous hit first keeps at most one hit highlighted; i must index a
            // hit already found.
            this.LowlightCurrentResult();
            this.m_currentHighlightedResult = i;
            this.m_searchHits[this.m_currentHighlightedResult].Range.HighlightType = HighlightType.Selection; 
            this.m_doc.HighlightRange(this.m_searchHits[this.m_currentHighlightedResult].Range);
        }

        public void LowlightCurrentResult()
        {
            if (this.m_currentHighlightedResult >= 0)
            {
                this.m_doc.RemoveHighlight(this.m_searchHits[this.m_currentHighlightedResult].Range);
                this.m_currentHighlightedResult = -1;
            }
        }

        public void Dispose()
        {
        }
    }
}
