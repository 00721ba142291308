/*
 * Expands programs that embed other programs. A linked program's XML holds element nodes of type
 * linked carrying a programId; FindInnerProgramId lists those ids, and CombineProgram replaces
 * each such node's content with the matching inner program's, scaled to the node's size, then
 * writes the merged XML back into the linked program. Ids are read from the linked program alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using RendaDex.Media.Model.DB;


namespace RendaDex.Media.Model.ProgramData
{
	public static class ProgramHelper
	{
		public static List<string> FindInnerProgramId(ProgramModel linkedProgram)
		{
			List<string> result = new List<string>();
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(linkedProgram.Xml);
			// The // path searches the whole document; ids come back in document order with
			// duplicates kept.
			XmlNodeList nodes = xmlDoc.SelectNodes("//element[@type='linked']");
			foreach (XmlNode node in nodes)
			{
				if (node.Attributes["programId"] != null)
				{
					string programId = node.Attributes["programId"].Value;
					if (!string.IsNullOrEmpty(programId))
					{
						result.Add(programId);
					}
				}
			}
			return result;
		}

		public static void CombineProgram(ProgramModel linkedProgram, List<ProgramModel> innerPrograms)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(linkedProgram.Xml);
			XmlNodeList linkedNodes = xmlDoc.SelectNodes("//element[@type='linked']");
			foreach (XmlNode linkedNode in linkedNodes)
			{
				if (linkedNode.Attributes["programId"] != null)
				{
					string programId = linkedNode.Attributes["programId"].Value;
					if (!string.IsNullOrEmpty(programId))
					{
						// Matched by exact Id; a linked node with no match, or whose inner XML has
						// no root named element, is left unchanged.
						ProgramModel innerProgram = innerPrograms.Find(
							new Predicate<ProgramModel>(
								delegate(ProgramModel p)
								{
									return p.Id == programId;
								})
							);
						if (innerProgram != null)
						{
							XmlDocument innerDoc = new XmlDocument();
							innerDoc.LoadXml(innerProgram.Xml);
							XmlNode innerProgramNode = innerDoc.SelectSingleNode("/element");
							if (innerProgramNode != null)
							{
								Combine(xmlDoc, linkedNode, innerProgramNode);
							}
						}
					}
				}
			}
			// The caller's model is changed in place.
			linkedProgram.Xml = xmlDoc.OuterXml;
		}

		private static void Combine(XmlDocument doc, XmlNode linkedNode, XmlNode innerProgramNode)
		{
			double linkedW = -1d, linkedH = -1d;
			if (linkedNode.Attributes["width"] != null)
			{
				double.TryParse(linkedNode.Attributes["width"].Value, out linkedW);
			}
			if (linkedNode.Attributes["height"] != null)
			{
				double.TryParse(linkedNode.Attributes["height"].Value, out linkedH);
			}
			double innerProgramW = -1d, innerProgramH = -1d;
			if (innerProgramNode.Attributes["width"] != null)
			{
				double.TryParse(innerProgramNode.Attributes["width"].Value, out innerProgramW);
			}
			if (innerProgramNode.Attributes["height"] != null)
			{
				double.TryParse(innerProgramNode.Attributes["height"].Value, out innerProgramH);
			}
			// Scaling runs only when all four sizes parse as positive; otherwise inner sizes are
			// copied unscaled.
			if (linkedW > 0 && linkedH > 0 && innerProgramW > 0 && innerProgramH > 0)
			{
				double MultipleW = linkedW / innerProgramW;
				double MultipleH = linkedH / innerProgramH;
				// From a node, // still searches that node's whole document, so the inner root is
				// scaled too. Example: linked 800×600 over inner 1600×1200 gives factors 0.5 and
				// 0.5, so a child of width 400 at left 100 becomes 200 at 50.
				XmlNodeList list = innerProgramNode.SelectNodes("//element[@width]");
				foreach (XmlNode node in list)
				{
					if (node.Attributes["width"] != null && node.Attributes["height"] != null)
					{
						double tempW = -1d, tempH = -1d;
						double.TryParse(node.Attributes["width"].Value, out tempW);
						double.TryParse(node.Attributes["height"].Value, out tempH);
						if (tempW > 0 && tempH > 0)
						{
							double tempResultW = tempW * MultipleW;
							double tempResultH = tempH * MultipleH;
							node.Attributes["width"].Value = tempResultW.ToString();
							node.Attributes["height"].Value = tempResultH.ToString();

							if (node.Attributes["left"] != null && node.Attributes["top"] != null)
							{
								double tempLeft = 0d, tempTop = 0d;
								double.TryParse(node.Attributes["left"].Value, out tempLeft);
								double.TryParse(node.Attributes["top"].Value, out tempTop);
								double tempResultLeft = tempLeft * MultipleW;
								double tempResultTop = tempTop * MultipleH;
								node.Attributes["left"].Value = tempResultLeft.ToString();
								node.Attributes["top"].Value = tempResultTop.ToString();
							}
						}
					}
				}
			}
			// Dropping type lets the inner root's type be copied in below; attributes already on
			// the linked node, such as width and height, win.
			linkedNode.Attributes.RemoveNamedItem("type");
			foreach (XmlAttribute att in innerProgramNode.Attributes)
			{
				string key = att.Name;
				string value = att.Value;
				if (linkedNode.Attributes[key] == null)
				{
					XmlAttribute newatt = doc.CreateAttribute(key);
					newatt.Value = value;
					linkedNode.Attributes.Append(newatt);
				}
			}
			// InnerXml reparses the inner markup into this document, carrying the scaled values,
			// so scaling must come first.
			linkedNode.InnerXml = innerProgramNode.InnerXml;
		}

	}
}
