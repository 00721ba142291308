/*
 * Declares a public class with no fields, properties or methods.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class APK
    {
    }
}
