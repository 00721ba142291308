/*
 * Serializable enum with one member, Online = 1, so the default value 0 has no name.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public enum PlayerState
    {
        Online = 1
    }
}
