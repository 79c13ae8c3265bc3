/*
 * Adds the six book properties shared by book-related events, taken from a library item's content
 * record, metadata, loan date and type characteristics.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public abstract class BookAnalyticsEvent : AnalyticsEvent
    {
        public BookAnalyticsEvent(DocumentLibraryItem libraryItem)
            : base()
        {
            DataPieces.Add(new AnalyticsData<string>("title", libraryItem.ContentRecord.Title));
            // A book counts as a loan whenever it has a loan expiration date; the file format is
            // sent as the enum's integer value.
            DataPieces.Add(new AnalyticsData<bool>("isLoan", (libraryItem.LoanExpirationDate != null)));
            DataPieces.Add(new AnalyticsData<string>("identifier", libraryItem.ContentRecord.Metadata.Identifier));
            DataPieces.Add(new AnalyticsData<int>("fileFormat", (int)libraryItem.TypeCharacteristics.AnalyticsFileFormat));
            DataPieces.Add(new AnalyticsData<string>("publisher", libraryItem.ContentRecord.Metadata.Publisher));
            DataPieces.Add(new AnalyticsData<string>("creator", libraryItem.ContentRecord.Metadata.Author));
        }
    }
}
