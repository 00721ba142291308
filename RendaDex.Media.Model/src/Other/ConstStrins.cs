/*
 * Shared constants: a named-pipe name, three check-state strings and the ScrollDirection enum.
 */
using System;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.Other
{
    public static  class NamedPipe_Manager
    {
        public const string NamedPipe_Name = "Adapater2Player";
    }

    [Serializable]
    public static class CheckState
    {
        public const string Checked = "checked";
        public const string CheckFailed = "checkfailed";
        public const string Unchecked = "unchecked";

    }

    /// <summary>
    /// 滚动方向
    /// </summary>
    public enum ScrollDirection
    {
        /// <summary>
        /// The values run from 0 to 4 in the order written, so RightToLeft is the default.
        /// </summary>
        RightToLeft,
        LeftToRight,
        TopToBom,
        BotomToTop,
        Bouncing
    }


}
