/*
 * Serializable filter settings: an integer Type, an optional Date, an AutoDelete flag and a
 * string-to-string Filter dictionary. Both constructors set Date to null, AutoDelete to true and
 * Filter to an empty dictionary; without an argument, Type is 255.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.NetWork
{
    [Serializable]
    public class UploadFilterModel
    {
        public UploadFilterModel()
        {
            this.Type = 255;
            this.Date = null;
            this.AutoDelete = true;
            this.Filter = new Dictionary<string, string>();
        }

        public UploadFilterModel(int type)
        {
            this.Type = type;
            this.Date = null;
            this.AutoDelete = true;
            this.Filter = new Dictionary<string, string>();
        }

        public int Type { get; set; }

        public DateTime? Date { get; set; }

        public bool AutoDelete { get; set; }

        public Dictionary<string, string> Filter { get; set; }
    }
}
