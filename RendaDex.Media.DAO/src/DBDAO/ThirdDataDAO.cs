using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Third-party data (e.g. bank rates) as UTF-8 text files named by the caller, in the folder
    /// opt/thirddata of the running program's base directory (the web root for the web).
    /// </summary>
    public class ThirdDataDAO : IThirdDataDAO
    {
        private static string FilePath(string fileName)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "opt", "thirddata");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetFileName(fileName));
        }

        /// <summary>
        /// Writes the content under the name; gives the file's path.
        /// </summary>
        public string Add(string content, string fileName)
        {
            string path = FilePath(fileName);
            File.WriteAllText(path, content ?? string.Empty, Encoding.UTF8);
            return path;
        }

        /// <summary>
        /// The file's text; null when there is no file of that name.
        /// </summary>
        public string ReadString(string fileName)
        {
            string path = FilePath(fileName);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        /// <summary>
        /// The file's JSON as a T; default when there is no file of that name.
        /// </summary>
        public T ReadObject<T>(string fileName)
        {
            string text = ReadString(fileName);
            return text == null ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
