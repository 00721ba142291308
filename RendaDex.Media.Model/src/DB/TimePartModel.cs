namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Serializable time part of a timeline, linked to its line through LineId.
    /// </summary>
    [System.Serializable]
    public class TimePartModel
    {
        // FIELD: ID
        private string id = string.Empty;
        // PROPERTY: ID
        public string ID { get { return id; } set { id = value; } }

        // FIELD: lineId
        private string lineId = string.Empty;
        // PROPERTY: lineId
        public string LineId { get { return lineId; } set { lineId = value; } }

        // FIELD: name
        private string name = string.Empty;
        // PROPERTY: name
        public string Name { get { return name; } set { name = value; } }

        // FIELD: isTiming
        private string isTiming = string.Empty;
        // PROPERTY: isTiming
        public string IsTiming { get { return isTiming; } set { isTiming = value; } }

        // FIELD: begintime
        private string begintime = string.Empty;
        // PROPERTY: begintime
        public string Begintime { get { return begintime; } set { begintime = value; } }

        // FIELD: length
        private int length = 0;
        // PROPERTY: length
        public int Length { get { return length; } set { length = value; } }

        // FIELD: mode
        private string mode = string.Empty;
        // PROPERTY: mode
        public string Mode { get { return mode; } set { mode = value; } }

        // FIELD: remark
        private string remark = string.Empty;
        // PROPERTY: remark
        public string Remark { get { return remark; } set { remark = value; } }
    }
}
