namespace Fennovan.JalsaVel.NetMessaging
{
    /// <summary>
    /// The types of messages that the remote can send to the client (FennoVan Reader)
    /// </summary>
    public enum ClientCommandType
    {
        // Just post the NowReadingBookBrowser page in the client via network
        UpdateLink
    }
}
