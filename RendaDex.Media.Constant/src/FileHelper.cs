using System;
using System.IO;
using System.Reflection;

namespace RendaDex.Media.Constant
{
    public static class FileHelper
    {
        /// <summary>
        /// The folder this assembly was loaded from (its original place, not a shadow copy).
        /// </summary>
        public static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
        }

        public static void CreateFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static string GetTempFile()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// A new file name, without extension, inside the given folder (made if missing).
        /// </summary>
        public static string GetTempFile_TempFolder(string folder)
        {
            CreateFolder(folder);
            return Path.Combine(folder, Guid.NewGuid().ToString("N"));
        }
    }
}
