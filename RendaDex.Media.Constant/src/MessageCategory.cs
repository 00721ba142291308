namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Category of a stored message: 1 is a request of the web (through its web services) to a
    /// player, which the media server relays.
    /// </summary>
    public enum MessageCategory
    {
        WSRequest = 1
    }
}
