namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Transit codes of the log requests; the upload filter is the same transit as
    /// TransitType.TransitUploadFilter.
    /// </summary>
    public enum Transits
    {
        LOG_UPLOAD_FILTER = 2010,
        LOG_NETWORK_MONITOR = 2012
    }
}
