/*
 * A serializable timeline record with ids and an element name that owns an ordered list of
 * TimePartModel entries.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 时间轴
    /// </summary>
    [System.Serializable]
    public class TimeLineModel
    {
        // FIELD: ID
        private string id = string.Empty;
        // PROPERTY: ID
        public string ID { get { return id; } set { id = value; } }

        // FIELD: plineId
        private string plineId = string.Empty;
        // PROPERTY: plineId
        public string PlineId { get { return plineId; } set { plineId = value; } }

        // FIELD: eleId
        private string eleId = string.Empty;
        // PROPERTY: eleId
        public string EleId { get { return eleId; } set { eleId = value; } }

        // FIELD: eleName
        private string eleName = string.Empty;
        // PROPERTY: eleName
        public string EleName { get { return eleName; } set { eleName = value; } }


        /// <summary>
        /// The list is created with the object and the property has no setter. The getter therefore
        /// hands out this same live list: callers add or remove parts on it directly and cannot
        /// swap it for null through the property.
        /// </summary>
        private List<TimePartModel> timeParts = new List<TimePartModel>();
        public List<TimePartModel> TimeParts
        {
            get
            {
                return this.timeParts;
            }
        }
    }
}
