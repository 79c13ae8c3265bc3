/*
 * Records a DocumentProgressTripwire book event carrying how much of the document has been read,
 * as a ten-percent bucket.
 */
using System;

using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class DocumentProgressTripwireAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "DocumentProgressTripwire"; }
        }

        public DocumentProgressTripwireAnalyticsEvent(int percentRead, DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            // The percent is rounded down to the nearest multiple of 10
            double roundedPercent = Math.Floor(percentRead / 10.0) * 10.0;
            // For example 47 becomes 40 and 100 stays 100; negative input floors downward, so -5
            // becomes -10.
            int dataPercent = (int)roundedPercent;

            // Log all data pieces
            DataPieces.Add(new AnalyticsData<int>("percentRead", dataPercent));
        }
    }
}
