/*
 * Stores one name-value attribute that belongs to the user in UserId.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //用户属性（桌面快捷方式、墙纸等）
    [Serializable]
    public class UserAttrModel
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
