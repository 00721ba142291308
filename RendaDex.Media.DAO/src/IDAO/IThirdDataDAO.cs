namespace RendaDex.Media.IDAO
{
    /// <summary>
    /// Third-party data: text files kept by name, not database rows.
    /// </summary>
    public interface IThirdDataDAO
    {
        string Add(string content, string fileName);
        string ReadString(string fileName);
        T ReadObject<T>(string fileName);
    }
}
