namespace RendaDex.Media.Constant
{
    /// <summary>
    /// A ward media resource's transfer state (wmresource.State). A film whose file is not yet on
    /// the FTP server is written with state "0" (OnDemandService.AddWmFilmInfo).
    /// </summary>
    public enum TransferStateEnum
    {
        File_NotUploaded = 0
    }
}
