namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Transit types (TransitRequestModel.TransitType) sent to a terminal. CapturePicture is the
    /// screenshot (101, as the player control and the player API name it); the others have codes
    /// of their own, apart from the literal codes the callers use.
    /// </summary>
    public enum TransitModel
    {
        CapturePicture = 101,
        QueryPlayer = 102,
        QueryDownload = 103,
        QueryCpuState = 104,
        DownloadPassword = 105,
        RecognitionCard = 106
    }
}
