/*
 * Holds one media resource's metadata: id, name, path, size, extension, category, hash,
 * modification time and user, duration and review state. The constructor gives every property a
 * non-null default so a new instance starts as an empty record.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //资源实体类
    public class ResourceModel
    {
        public ResourceModel()
        {
            Id = 0;
            Name = String.Empty;
            Path = String.Empty;
            Size = 0;
            Extension = String.Empty;
            Category = String.Empty;
            Hash = String.Empty;
            ModifyTime = DateTime.MinValue;
            ModifyUser = String.Empty;
            Duration = 0.0M;
            // State starts at -1, so a freshly constructed resource reads as upload not finished
            // under the scale noted on the State property.
            State = -1;
        }

        //资源ID
        public long Id { get; set; }

        //名称
        public string Name { get; set; }

        //路径
        public string Path { get; set; }

        //大小
        public long Size { get; set; }

        //扩展名
        public string Extension { get; set; }

        public string Category { get; set; }

        //Hash值
        public string Hash { get; set; }

        //最后修改时间
        public DateTime ModifyTime { get; set; }

        //修改用户
        public string ModifyUser { get; set; }

        //时长
        public Decimal Duration { get; set; }

        //资源状态// 2 审核通过 1 审核中 0 审核未通过 -1 上传未完成
        public int State { get; set; }

    }
}
