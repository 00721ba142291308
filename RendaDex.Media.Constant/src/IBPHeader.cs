namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Frame codes of a synchronous transit through the media server, as MediaServerTool reads
    /// them: the request 301, the terminal's answer 302, 5 and 303 while it waits, 1 to end.
    /// </summary>
    public enum IBPHeader
    {
        ClientRequest = 0,
        LogoutInform = 1,
        ClientResponse = 2,
        LogoutRequest = 3,
        LogoutResponse = 4,
        Error = 5,
        Transit = 301,
        TransitResponse = 302,
        TransitError = 303
    }
}
