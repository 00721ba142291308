using System;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// What a terminal uploads; flags, so a request can ask for several. The lower-case names are
    /// the upload categories.
    /// </summary>
    [Flags]
    public enum UploadType
    {
        File = 1,
        BeatRecord = 2,
        HardwareInfo = 4,
        Log = 8,
        Debug = 16,
        Error = 32,
        Monitor = 64,
        Statistic = 128,
        AdvStatistic = 256,
        ApplicationStatus = 512,
        FileWatch = 1024,
        Face = 2048,
        FacePicture = 4096,
        InteractionInfo = 8192,
        Model = 16384,
        RunApk = 32768,
        Vote = 65536
    }
}
