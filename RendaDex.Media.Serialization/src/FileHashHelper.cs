/*
 * GetHash returns the string form of a new value from IDHelper.NewID as the hash for a file.
 */
using RendaDex.Media.Constant;
namespace RendaDex.Media.Serialization
{
    public static class FileHashHelper
    {
        public static string GetHash(string fileName)
        {
            return IDHelper.NewID().ToString();
        }
    }
}
