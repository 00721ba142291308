namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Frame types on the media server's TCP port. Some names share a number: a code means a
    /// request or a transit command by its place in a conversation.
    /// </summary>
    public enum MessageType
    {
        ClientDisconnect = 1,
        CLIENT_EXIT = 1,
        RefuseRequest = 3,

        TransitRequest = 301,
        NotifyPasswordFlag = 301,
        TransitResponse = 302,
        QueryDeviceList = 303,

        Stop = 303,
        Play = 304,
        Pause = 305,
        Restart = 406,
        Shutdown = 407,
        GetVolume = 501,
        SetVolume = 502,

        RequestTime = 901,
        ResponseTime = 902,

        C2S_SyncDataTask = 1101,
        C2S_Ack = 1102,

        Startup = 1401,
        StartupResponse = 1402
    }
}
