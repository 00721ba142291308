namespace RendaDex.Media.CommonLibrary
{
    /// <summary>
    /// The options MySQL's CHECK TABLE and REPAIR TABLE take.
    /// </summary>
    public static class Variable
    {
        public static readonly string[] patternArr = { "quick", "fast", "medium", "extended", "changed" };
        public static readonly string[] repairPatternArr = { "quick", "extended" };
    }
}
