using System;

using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Emitted per page turn for analytics, apart from the one-minute cloud position sync.
    /// </summary>
    public class PageTurnAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "PageTurn"; }
        }

        // AOP: Constructor has to initialize the DataPieces instance variable by adding 5
        //  AnalyticsData's initialized to chapterName, firstReadDate, chapterStartLocation,
        //  timeSpent, and percentageRead. The keys must be chapter, firstReadDate,
        //  chapterStartLocation, timeSpent, and percentageRead.
        public PageTurnAnalyticsEvent(String chapterName, long firstReadDate, double chapterStartLocation, int timeSpent, double percentageRead,
            DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            DataPieces.Add(new AnalyticsData<String>("chapter", chapterName));
            DataPieces.Add(new AnalyticsData<long>("firstReadDate", firstReadDate));
            DataPieces.Add(new AnalyticsData<double>("chapterStartLocation", chapterStartLocation));
            // Integer time spent; its unit is set by the caller.
            DataPieces.Add(new AnalyticsData<int>("timeSpent", timeSpent));
            DataPieces.Add(new AnalyticsData<double>("percentageRead", percentageRead));
        }
    }
}
