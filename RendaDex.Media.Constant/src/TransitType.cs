namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Transit codes sent to a terminal inside a TransitRequestModel.
    /// </summary>
    public enum TransitType
    {
        MediaTransit = 2001,
        PowerOff = 2003,
        PowerOn = 2004,
        ModifyTime = 2005,
        AutoPower = 2006,
        OpenConnection = 2007,
        DebugTransit = 2008,
        SendTransit = 2009,
        TransitUploadFilter = 2010,
        TransitBeatRecord = 2011
    }
}
