using System;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Annotation events; the name comes from a table indexed by the enum's integer value.
    /// </summary>
    public class HighlightAnalyticsEvent : BookAnalyticsEvent
    {
        private static readonly string[] s_eventNames;
        
        private readonly string m_eventName;
        
        protected override string EventName
        {
            get { return m_eventName; }
        }

        // AOP: Static constructor has to initialize the s_eventNames array
        static HighlightAnalyticsEvent()
        {
            // Sized by enum value count and indexed by value, so enum values must run 0..n-1; a
            // value without an entry gives a null name.
            s_eventNames = new string[Enum.GetValues(typeof(HighlightEventType)).Length];
            
            s_eventNames[(int)HighlightEventType.AnnotationAdd] = "AnnotationAdd";
            s_eventNames[(int)HighlightEventType.AnnotationUpdate] = "AnnotationUpdate";
            s_eventNames[(int)HighlightEventType.AnnotationDelete] = "AnnotationDelete";
            s_eventNames[(int)HighlightEventType.Share] = "Share";
        }

        public HighlightAnalyticsEvent(HighlightEventType eventType, Annotation annotation, Document doc,
            DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            // AOP: Constructor has to initialize the m_eventName with the appropriate s_eventNames element 
            //  based on eventType
            m_eventName = s_eventNames[(int)eventType];

            // AOP: Constructor has to initialize the following local variables as follows:
            //  * startLocation has to be the annotation's start bookmark page number.
            double startLocation = doc.GetPageNumberFromBookmark(annotation.Start);
            //  * endLocation is the annotation's end bookmark page number if it exists,
            //  otherwise it is 0.
            double endLocation = !String.IsNullOrEmpty(annotation.End) ? doc.GetPageNumberFromBookmark(annotation.End) : 0;
            //  * chapter is the title of the chapter enclosing the startLocation if that chapter exists,
            //  otherwise it is an empty string.
            TOCItem chapterItem = doc.FindEnclosingChapter(startLocation);
            // Without an enclosing chapter the chapter is "" and its start location is 0.
            String chapter = chapterItem != null ? chapterItem.Title : String.Empty;
            //  * chapterStartLocation is the page number of the chapter enclosing the startLocation if
            //  that chapter exists, otherwise it is 0.
            double chapterStartLocation = chapterItem != null ? chapterItem.PagePosition : 0;

            // Log all data pieces
            DataPieces.Add(new AnalyticsData<string>("chapter", chapter));
            DataPieces.Add(new AnalyticsData<double>("chapterStartLocation", chapterStartLocation));
            DataPieces.Add(new AnalyticsData<double>("endLocation", endLocation));
            DataPieces.Add(new AnalyticsData<double>("startLocation", startLocation));
            // Sends the highlighted text itself to analytics.
            DataPieces.Add(new AnalyticsData<string>("highlightedString", annotation.Excerpt));
        }
    }
}
