/*
 * Plain settings models for projectors and their schedules. New objects get a fresh GUID as their
 * ID in "D" format, and copy constructors build new schedule objects from an existing model.
 */
using System;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.Other
{
    public class ProjectorModel
    {
        public ProjectorModel()
        {
            // The "D" format gives 32 hex digits in hyphenated groups, without braces.
            ID = Guid.NewGuid().ToString("D");
            Name = "";
            OpenProjector = "";
            CloseProjector = "";
            ChangeProjector = "";
            // Stored as text at minute precision, so a change at 14:05:59 is recorded as "...
            // 14:05".
            ModifyTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            ModifyBy = "";
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string OpenProjector { get; set; }
        public string CloseProjector { get; set; }
        public string ChangeProjector { get; set; }
        public string ModifyTime { get; set; }
        public string ModifyBy { get; set; }

    }
    public class JobProjectorScheduleModel
    {
        public JobProjectorScheduleModel()
        {
            Time1 = 0;
            Time2 = 0;
            W1 = false;
            W2 = false;
            W3 = false;
            W4 = false;
            W5 = false;
            W6 = false;
            W7 = false;
            Enabled = false;
        }
        /// <summary>
        /// Copies every field from obj, and throws if obj is null.
        /// </summary>
        public JobProjectorScheduleModel(JobProjectorScheduleModel obj)
        {
            Time1 = obj.Time1;
            Time2 = obj.Time2;
            W1 = obj.W1;
            W2 = obj.W2;
            W3 = obj.W3;
            W4 = obj.W4;
            W5 = obj.W5;
            W6 = obj.W6;
            W7 = obj.W7;
            Enabled = obj.Enabled;
        }
        public int Time1 { get; set; }
        public int Time2 { get; set; }
        public bool W1 { get; set; }
        public bool W2 { get; set; }
        public bool W3 { get; set; }
        public bool W4 { get; set; }
        public bool W5 { get; set; }
        public bool W6 { get; set; }
        public bool W7 { get; set; }
        public bool Enabled { get; set; }
    }
    /// <summary>
    /// 投影机模型
    /// </summary>
    public class ProjectorPlayerModel
    {
        /// <summary>
        /// Each new model gets its own ID and two separate, empty schedule objects.
        /// </summary>
        public ProjectorPlayerModel()
        {
            ProjectorID = Guid.NewGuid().ToString("D");
            DeviceID = "";
            AutoOpenProjector = false;
            AutoCloseProjector = false;
            OpenProjectorSchedule = new JobScheduleModel();
            CloseProjectorSchedule = new JobScheduleModel();
        }
        public ProjectorPlayerModel(ProjectorPlayerModel obj)
        {
            ProjectorID = obj.ProjectorID;
            DeviceID = obj.DeviceID;
            AutoOpenProjector = obj.AutoOpenProjector;
            AutoCloseProjector = obj.AutoCloseProjector;
            // Builds new JobScheduleModel objects from the source's schedules, so the copy does
            // not share those references with the source.
            OpenProjectorSchedule = new JobScheduleModel(obj.OpenProjectorSchedule);
            CloseProjectorSchedule = new JobScheduleModel(obj.CloseProjectorSchedule);
        }
        public string ProjectorID { get; set; }
        public string DeviceID { get; set; }
        public bool AutoOpenProjector { get; set; }
        public bool AutoCloseProjector { get; set; }
        public JobScheduleModel OpenProjectorSchedule { get; set; }
        public JobScheduleModel CloseProjectorSchedule { get; set; }
    }
}
