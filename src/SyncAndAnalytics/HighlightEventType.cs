namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public enum HighlightEventType
    {
        // The order of these is important, do not change/insert! Worst case, add a new one to the end.
        AnnotationAdd = 0,
        /// <summary>
        /// Values are positional from zero and are likely stored or sent as numbers, so new ones go
        /// at the end only. Share covers both image and text sharing.
        /// </summary>
        AnnotationUpdate,
        AnnotationDelete,
        Share   // Use this for all types of sharing (image or text)
    }
}
