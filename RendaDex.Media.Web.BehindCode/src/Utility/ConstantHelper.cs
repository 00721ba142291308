/*
 * Holds the three file-name suffixes as compile-time constants, grouped under the nested
 * FileExtension class.
 */
namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class ConstantHelper
    {
        public  class FileExtension
        {
            public const string Downloading = ".tmp";
            public const string Normal = ".sw";
            public const string Handled = ".bak";
        }
    }
}
