/*
 * String constants normal, stretch and full name the video play styles.
 */
namespace RendaDex.Media.Model.Other
{
    public class ProgramVideoPlayStyle
    {
        public const string NORMAL = "normal";
        public const string STRETCH = "stretch";
        public const string FULL = "full";

    }
}
