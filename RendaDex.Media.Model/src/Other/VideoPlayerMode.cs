/*
 * A serializable enum of play modes; Normal, with value 0, is its only member.
 */
using System;

namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// 播放模式
    /// </summary>
    [Serializable]
    public enum VideoPlayerMode
    {
        Normal
    }
}
