/*
 * Serializable record of three strings: its own Id, a GroupId and a RoleId.
 */
using System;
namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class GroupRoleRefModel
    {
        public string Id { get; set; }
        public string GroupId { get; set; }
        public string RoleId { get; set; }
    }
}
