/*
 * Records a Search event for a library item, logging the search term under the key "searchTerm".
 */
using System;

using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class SearchAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "Search"; }
        }

        public SearchAnalyticsEvent(DocumentLibraryItem libraryItem, String searchTerm) : base(libraryItem)
        {
            DataPieces.Add(new AnalyticsData<String>("searchTerm", searchTerm));
        }
    }
}
