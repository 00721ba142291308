namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Category of a message the media server fetches from the web's message store. SERVER is
    /// the category it asks for (PopCategoryMessages(n, 1)); the web stores its requests with 1.
    /// </summary>
    public enum Category
    {
        SERVER = 1,
        LOG = 2
    }
}
