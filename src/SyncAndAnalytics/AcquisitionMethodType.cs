namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public enum AcquisitionMethodType
    {
        // Normal download into the library
        InternalDownload,
        // Copy into the BOOKS directory, either manual or explicit copy
        Sideload,
        // Just passively passed the ASCM file in the command line without having explicitly requested it
        ExternalDownload,
        // Added by hand from the library's own add-book command
        Manually
    }
}
