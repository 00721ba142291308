/*
 * A serializable group record. Groups can nest through ParentId, and Code, Desc and Remark are
 * plain strings.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //分组实体类
    [Serializable]
    public class GroupModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Desc { get; set; }
        //上级分组
        public string ParentId { get; set; }
        public string Remark { get; set; }
    }
}
