namespace RendaDex.Media.Messaging.Protocol
{
    /// <summary>
    /// Category of a message the media server makes for a terminal itself.
    /// </summary>
    public enum ProtocolCategory
    {
        REQUEST = 1
    }

    /// <summary>
    /// What a server-made request asks a terminal for.
    /// </summary>
    public enum ProtocolRequest
    {
        UploadFilters = 1,
        BeatRecord = 2
    }
}
