/*
 * Holds one customer evaluation of a service: who served (staff, group, window, device), which
 * ticket and business type, the score and its text, a creation time and an optional photo or video
 * reference. Every string field starts as string.Empty, so a fresh instance never returns null
 * from those properties unless null is assigned explicitly.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class EvaluateModel
    {
        private string id = string.Empty;
        private string staffCode = string.Empty;
        private string groupId = string.Empty;
        private string winNum = string.Empty;
        private string deviceId = string.Empty;
        private string queueNumber = string.Empty;
        private string businessTypeCode = string.Empty;
        /// <summary>
        /// Score is a string, not a number; ScoreText is a separate field and nothing here derives
        /// one from the other.
        /// </summary>
        private string score = string.Empty;
        private string scoreText = string.Empty;
        /// <summary>
        /// CreateTime defaults to the local time the object is constructed, not to the moment the
        /// evaluation is stored.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        private string evalService = string.Empty;

        /// <summary>
        /// Photo, PhotoHash and VideoPath are auto-properties without initializers, so unlike the
        /// fields above they are null until set and must be checked before use. PhotoHash is not
        /// computed from Photo anywhere in this class.
        /// </summary>
        public byte[] Photo { get; set; }

        public string PhotoHash { get; set; }

        public string VideoPath { get; set; }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string StaffCode
        {
            get
            {
                return this.staffCode;
            }
            set
            {
                this.staffCode = value;
            }
        }

        public string GroupId
        {
            get
            {
                return this.groupId;
            }
            set
            {
                this.groupId = value;
            }
        }

        public string WinNum
        {
            get
            {
                return this.winNum;
            }
            set
            {
                this.winNum = value;
            }
        }

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
            set
            {
                this.deviceId = value;
            }
        }

        public string QueueNumber
        {
            get
            {
                return this.queueNumber;
            }
            set
            {
                this.queueNumber = value;
            }
        }

        public string BusinessTypeCode
        {
            get
            {
                return this.businessTypeCode;
            }
            set
            {
                this.businessTypeCode = value;
            }
        }

        public string Score
        {
            get
            {
                return this.score;
            }
            set
            {
                this.score = value;
            }
        }

        public string ScoreText
        {
            get
            {
                return this.scoreText;
            }
            set
            {
                this.scoreText = value;
            }
        }

        public DateTime CreateTime
        {
            get
            {
                return this.createTime;
            }
            set
            {
                this.createTime = value;
            }
        }

        public string EvalService
        {
            get
            {
                return this.evalService;
            }
            set
            {
                this.evalService = value;
            }
        }
    }
}
