namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Type of a stored message within its Category. DEVICE_ANTI is the web's password-change
    /// notice (NotifyPasswordFlag, 301).
    /// </summary>
    public enum Types
    {
        SEND_SCREEN_TASK_REQ = 101,
        LOG_UPLOAD_FILTER_REQ = 201,
        LOG_NETWORK_MONITOR_REQ = 202,
        DEVICE_ANTI = 301
    }
}
