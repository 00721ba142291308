/*
 * Declares TmpThred, a public class with no members.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class TmpThred
    {
    }
}
