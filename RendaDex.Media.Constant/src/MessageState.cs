namespace RendaDex.Media.Constant
{
    /// <summary>
    /// State of a stored message: a new one is 0.
    /// </summary>
    public enum MessageState
    {
        Default = 0,
        New = 0
    }

    /// <summary>
    /// State the media server sets on a stored message it could not deliver yet.
    /// </summary>
    public enum MessageStates
    {
        PENDING = 1
    }
}
