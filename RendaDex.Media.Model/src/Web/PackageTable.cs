/*
 * XML message envelopes: PackageTable and PackageLabel both serialize with root element Package
 * and no namespace, and differ only in the Type each constructor sets. Their Data wraps a
 * NotifyModel carrying the message fields.
 */
using System;
using System.Xml.Serialization;

namespace RendaDex.Media.Model.Web
{
    [XmlRoot(ElementName = "Package",Namespace = "")]
    [Serializable]
    public class PackageTable
    {
        public int Type { get; set; }

        /// <summary>
        /// 视图编号
        /// </summary>
        public string ViewNumber { get; set; }

        public DataLabelModel Data { get; set; }

        public PackageTable()
        {
            // A table package starts with Type 1.
            Type = 1;
        }
    }

    [XmlRoot(ElementName = "Package", Namespace = "")]
    [Serializable]
    public class PackageLabel
    {
        public int Type { get; set; }
        /// <summary>
        /// 视图编号
        /// </summary>
        public string ViewNumber { get; set; }
        public DataLabelModel Data { get; set; }

        public PackageLabel()
        {
            // A label package starts with Type 0; since both classes share the Package root, Type
            // is the value that sets them apart.
            Type = 0;
        }
    }
    [Serializable]
    public class DataLabelModel
    {
        public NotifyModel NotifyModel { get; set; }

       
    }
     
    /// <summary>
    /// Wraps a TableModel; unlike the label types, neither this class nor TableModel is marked
    /// Serializable.
    /// </summary>
    public class DataTableModel
    {
        public TableModel Table { get; set; }

       
    }

    [Serializable]
    public class NotifyModel
    {
        public string ID
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string TenderNO
        {
            get;
            set;
        }

        public string TenderPart
        {
            get;
            set;
        }

        public string Remark
        {
            get;
            set;
        }
    }

    public class TableModel
    {
    }
}
