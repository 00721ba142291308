/*
 * Builds Package XML messages and returns them as text. FormatTable turns delimited strings into a
 * table, and FormatTenderLabel wraps one notice. Both build an XmlDocument whose Package root
 * holds Type, ViewNumber, Title and Data children, with Type taken from a CodeType value. ReadXml
 * then turns the document into a string, indented or on one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RendaDex.Media.Constant;
namespace RendaDex.Media.Serialization
{
    public class ExchangeHelper
    {
        public static string FormatTable(string viewNumber, string title, List<string> data, string spliter, bool isIndented)
        {
            // Each string in data becomes one tr, and spliter separates its td cells.
            XmlDocument xml = NewTableXML(viewNumber, title, data, spliter);
            return ReadXml(xml, isIndented);
        }

        public static string FormatTenderLabel(string viewNumber, string title, string message, string tenderNO, string tenderPart, string remark, bool isIndented)
        {
            // The notice Id is always "0".
            XmlDocument xml = NewNotifyXML(viewNumber, title, "0", message, tenderNO, tenderPart, remark);
            return ReadXml(xml, isIndented);
        }
        #region private
        /// <summary>
        /// Writes into memory as UTF-8 bytes and decodes them back into a string.
        /// </summary>
        private static string ReadXml(XmlDocument xml, bool isIndented)
        {
            string result;
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
                {
                    // Indented puts child elements on their own lines; None writes the whole
                    // document on one line.
                    writer.Formatting = isIndented ? Formatting.Indented : Formatting.None;
                    xml.Save(writer);
                    result = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// .../.../.../.../Package
        /// .../.../.../<Type>0</Type>
        /// .../.../.../<ViewNumber>viewnumber</ViewNumber>
        /// .../.../.../<Title>title</Title >
        /// .../.../.../<Data>
        /// .../.../.../.../ <NotifyModel>
        /// .../.../.../.../  < Id > 0 </ Id >
        /// .../.../.../.../  < Message >message</Message>
        /// .../.../.../.../  < TenderNO > 11</TenderNO>
        /// .../.../.../.../  < TenderPart > 22</TenderPart>
        /// .../.../.../.../  < Remark > 33</Remark>
        /// .../.../.../.../ </NotifyModel>
        /// .../.../.../</ Data >
        /// .../.../</ Package >
        /// </summary>
        /// <returns></returns>
        private static XmlDocument NewNotifyXML(string viewNumber, string title, string id, string message, string tenderNO, string tenderPart, string remark)
        {
            XmlDocument xmldocument = new XmlDocument();
            XmlNode xmlnode = xmldocument.CreateElement("Package");

            XmlNode firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Type", null);
            // Type carries the integer of CodeType.pushText, not its name.
            firstItem.InnerText = ((int)CodeType.pushText).ToString();
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "ViewNumber", null);
            firstItem.InnerText = viewNumber;
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Title", null);
            firstItem.InnerText = title;
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Data", null);
            XmlElement child = xmldocument.CreateElement("NotifyModel");

            XmlNode childItem = xmldocument.CreateNode(XmlNodeType.Element, "Id", null);
            childItem.InnerText = id;
            child.AppendChild(childItem);

            childItem = xmldocument.CreateNode(XmlNodeType.Element, "Message", null);
            // The InnerText setter escapes markup characters, so text such as <b> in a message
            // stays literal text instead of becoming elements.
            childItem.InnerText = message;
            child.AppendChild(childItem);

            childItem = xmldocument.CreateNode(XmlNodeType.Element, "TenderNO", null);
            childItem.InnerText = tenderNO;
            child.AppendChild(childItem);

            childItem = xmldocument.CreateNode(XmlNodeType.Element, "TenderPart", null);
            childItem.InnerText = tenderPart;
            child.AppendChild(childItem);

            childItem = xmldocument.CreateNode(XmlNodeType.Element, "Remark", null);
            childItem.InnerText = remark;
            child.AppendChild(childItem);

            firstItem.AppendChild(child);
            xmlnode.AppendChild(firstItem);

            xmldocument.AppendChild(xmlnode);
            return xmldocument;
        }

        /// <summary>
        /// .../.../.../.../Package
        /// .../.../.../<Type>1</Type>
        /// .../.../.../<ViewNumber>viewnumber</ViewNumber>
        /// .../.../.../<Title>title</Title >
        /// .../.../.../<Data>
        /// .../.../.../../ <table>
        /// .../.../.../../  <tr> <td></td><td></td> </tr>
        /// .../.../.../../  <tr> <td></td><td></td> </tr>
        /// .../.../.../../  <tr> <td></td><td></td> </tr>
        /// .../.../.../../ </table>
        /// .../.../.../</ Data >
        /// .../.../</ Package >
        /// </summary>
        /// <returns></returns>
        private static XmlDocument NewTableXML(string viewNumber, string title, List<string> data, string spliter)
        {
            XmlDocument xmldocument = new XmlDocument();
            XmlNode xmlnode = xmldocument.CreateElement("Package");

            XmlNode firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Type", null);
            // The CodeType.pushTable integer marks this package as a table.
            firstItem.InnerText = ((int)CodeType.pushTable).ToString();
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "ViewNumber", null);
            firstItem.InnerText = viewNumber;
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Title", null);
            firstItem.InnerText = title;
            xmlnode.AppendChild(firstItem);

            firstItem = xmldocument.CreateNode(XmlNodeType.Element, "Data", null);
            XmlElement table = xmldocument.CreateElement("table");

            // The column count comes from the first string with empty parts dropped, while every
            // row, this one included, is split keeping empty parts. data must hold at least one
            // string, or First throws InvalidOperationException.
            var td = data.First();
            // For example, "a||c" counts as 2 columns, although its own row later yields 3 cells.
            var tdBrotherNumber = td.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries);
            int num = tdBrotherNumber.Length;
            XmlNode trChid = null, tdChid = null;
            foreach (var str in data)
            {
                trChid = xmldocument.CreateNode(XmlNodeType.Element, "tr", null);
                tdBrotherNumber = str.Split(new string[] { spliter }, StringSplitOptions.None);
                // Rows with fewer parts than that count are dropped, and longer rows are kept
                // whole. With spliter "|" and first string "a|b|c", "x|y" is skipped, "x||z" gives
                // three cells with an empty middle one, and "1|2|3|4" gives four.
                if (tdBrotherNumber.Length < num)
                { continue; }
                foreach (var brother in tdBrotherNumber)
                {
                    tdChid = xmldocument.CreateNode(XmlNodeType.Element, "td", null);
                    tdChid.InnerText = brother;
                    trChid.AppendChild(tdChid);
                }
                table.AppendChild(trChid);
            }
            firstItem.AppendChild(table);
            xmlnode.AppendChild(firstItem);

            xmldocument.AppendChild(xmlnode);
            return xmldocument;
        }
        #endregion

    }
}
