using System.Collections.Generic;

namespace RendaDex.Media.Model.NetWork
{
    /// <summary>
    /// Packaging task that records progress, timing, the result, and its source and destination
    /// file lists.
    /// </summary>
    public class DirectoryPackageTaskModel
    {
        // FIELD: remark
        private string remark = string.Empty;
        // PROPERTY: remark
        public string Remark { get { return remark; } set { remark = value; } }
        //打包文件功能的类型
        public enum TaskType {
            /// <summary>
            /// The numbers are explicit, so they stay stable when stored or sent as integers;
            /// renumbering them changes how existing tasks are read.
            /// </summary>
            NewTask =0, //打包新任务类型
            DeleteTask=1, //删除文件后打包任务类型
            ListTask=2, //追加打包文件任务类型
        }

        // FIELD: id
        private string id = string.Empty;
        // PROPERTY: id
        public string Id { get { return id; } set { id = value; } }

        // FIELD: type
        private TaskType type;
        // PROPERTY: type
        public TaskType Type { get { return type; } set { type = value; } }

        // FIELD: userId
        private string userId = string.Empty;
        // PROPERTY: userId
        public string UserId { get { return userId; } set { userId = value; } }
        // FIELD: name
        private string name = string.Empty;
        // PROPERTY: name
        public string Name { get { return name; } set { name = value; } }

        // FIELD: percent
        private int percent = 0;
        // PROPERTY: percent
        public int Percent { get { return percent; } set { percent = value; } }

        // FIELD: state
        private int state = 0;
        // PROPERTY: state
        public int State { get { return state; } set { state = value; } }

        // FIELD: remainTime
        private long remainTime = 0;
        // PROPERTY: remainTime
        public long RemainTime { get { return remainTime; } set { remainTime = value; } }

        // FIELD: elapsedTime
        private long elapsedTime = 0;
        // PROPERTY: elapsedTime
        public long ElapsedTime { get { return elapsedTime; } set { elapsedTime = value; } }


        // FIELD: result
        private string result = string.Empty;
        // PROPERTY: result
        public string Result { get { return result; } set { result = value; } }

        // FIELD: targetFile
        private string targetFile = string.Empty;
        // PROPERTY: targetFile
        public string TargetFile { get { return targetFile; } set { targetFile = value; } }

        // FIELD: sourceFileList
        private List<string> sourceFileList = new List<string>();
        // PROPERTY: sourceFileList
        public List<string> SourceFileList { get { return sourceFileList; } set { sourceFileList = value; } }

        // FIELD: rootPath
        private string rootPath = string.Empty;
        // PROPERTY: rootPath
        public string RootPath { get { return rootPath; } set { rootPath = value; } }

        // FIELD: destFileList
        private List<string> destFileList = new List<string>();
        // PROPERTY: destFileList
        public List<string> DestFileList { get { return destFileList; } set { destFileList = value; } }
    }
}
