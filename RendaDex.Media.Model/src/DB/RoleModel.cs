/*
 * A serializable role record with only an id and a name.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //角色实体类
    [Serializable]
    public class RoleModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
