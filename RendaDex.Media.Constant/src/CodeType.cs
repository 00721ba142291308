namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Kind of an exchange package, written as its number: a text notice or a table.
    /// </summary>
    public enum CodeType
    {
        pushText = 0,
        pushTable = 1
    }
}
