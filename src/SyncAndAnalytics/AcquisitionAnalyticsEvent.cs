/*
 * Records a book acquisition: the base adds the six book properties, then this adds the
 * acquisition method's integer value under acquisitionMethod.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AcquisitionAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "Acquisition"; }
        }

        public AcquisitionAnalyticsEvent(AcquisitionMethodType acquisitionMethodType, DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            DataPieces.Add(new AnalyticsData<int>("acquisitionMethod", (int)acquisitionMethodType));
        }
    }
}
