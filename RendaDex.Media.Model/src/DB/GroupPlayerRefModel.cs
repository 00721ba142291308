/*
 * Serializable record of three strings: its own Id, a PlayerId and a GroupId.
 */
using System;
namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class GroupPlayerRefModel
    {
        public string Id { get; set; }
        public string PlayerId { get; set; }
        public string GroupId { get; set; }
    }
}
