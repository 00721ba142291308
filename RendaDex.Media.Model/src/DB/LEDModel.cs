/*
 * Describes an LED device and owns its list of LEDAttributeModel name/value rows. The three lookup
 * methods filter that list by attribute name after lowercasing both the stored Name and the
 * argument, so lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RendaDex.Media.Model.DB
{
    //LED设备实体类
    public class LEDModel
    {
        private string id = string.Empty;
        private string name = string.Empty;
        private string deviceId = string.Empty;
        private string groupId = string.Empty;
        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// The list starts empty so lookups on a new device return null or an empty list instead of
        /// throwing; assigning null through Attributes makes every lookup throw.
        /// </summary>
        private List<LEDAttributeModel> attributes = new List<LEDAttributeModel>();

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public string GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }

        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public List<LEDAttributeModel> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        /// <summary>
        /// 根据属性名称，获取属性值
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <returns>属性值</returns>
        public String GetAttributeValueByName(String name)
        {
            // Returns the Value of the first matching row in list order, or null when none
            // matches; rows Width=64 and width=128 yield 64. The argument and every row's Name
            // must be non-null because ToLower is called on both.
            return (from p in attributes where p.Name.ToLower() == name.ToLower() select p.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// 根据属性名称获取属性值列表
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <returns>属性值列表</returns>
        public List<String> GetAttributeList(String name)
        {
            // Returns every matching value in list order, or an empty list when nothing matches.
            return (from p in attributes where p.Name.ToLower() == name.ToLower() select p.Value).ToList();
        }

        /// <summary>
        /// 根据名称获取属性
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <returns></returns>
        public LEDAttributeModel GetAttributeByName(String name)
        {
            return (from p in attributes where p.Name.ToLower() == name.ToLower() select p).FirstOrDefault();
        }
    }
}
