/*
 * Enumerates resource states; Unkown is the default value zero.
 */
namespace RendaDex.Media.Web.BehindCode.Constant
{
    public enum ResoureStatus
    {
        Unkown,
        CanUsed
    }
}
