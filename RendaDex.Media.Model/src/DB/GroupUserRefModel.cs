/*
 * Serializable record of three strings: its own Id, a UserId and a GroupId.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class GroupUserRefModel
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
    }
}
