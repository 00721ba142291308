/*
 * Holds one data-source record as plain string properties, each backed by a private field with no
 * validation or conversion, and is marked serializable so instances can pass through .NET
 * serialization.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class DatasourceModel
    {
        private string _id;
        private string _name;
        private string _src;
        private string _remarks;
        private string _type;
        private string _status;
        /// <summary>
        /// Time and Status are kept as strings, so their format is whatever the code that fills
        /// this object writes; nothing here parses them.
        /// </summary>
        private string _time;
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Src
        {
            get { return _src; }
            set { _src = value; }
        }
        public string Remarks
        {
            get { return _remarks; }
            set { _remarks = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public string Time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
}
