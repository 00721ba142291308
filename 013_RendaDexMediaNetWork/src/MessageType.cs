namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// Frame types on the media server's TCP port, as the clients that import this namespace name
    /// them (the web's PlayerAPI, the RequestTime plug-in); the same numbers as
    /// RendaDex.Media.Constant.MessageType.
    /// </summary>
    public enum MessageType
    {
        ClientDisconnect = 1,
        CLIENT_EXIT = 1,
        RefuseRequest = 3,

        TransitRequest = 301,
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

        Startup = 1401,
        StartupResponse = 1402
    }
}
