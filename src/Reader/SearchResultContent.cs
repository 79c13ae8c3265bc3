/*
 * Immutable pairing of a formatted search result TextBlock with the document location it refers
 * to, as produced by SearchHit.GenerateContent.
 */
namespace Fennovan.JalsaVel.Reader
{
    using System.Windows.Controls;
    using Fennovan.JalsaVel.Interop;

    public class SearchResultContent
    {
        private readonly TextBlock m_textBlock;
        /// <summary>
        /// The start location of the described hit.
        /// </summary>
        private readonly Location m_location;

        public TextBlock FormattedSearchText
        {
            get { return this.m_textBlock; }
        }

        public Location Location
        {
            get { return this.m_location; }
        }

        public SearchResultContent(TextBlock textBlock, Location location)
        {
            this.m_textBlock = textBlock;
            this.m_location = location;
        }
    }
}
