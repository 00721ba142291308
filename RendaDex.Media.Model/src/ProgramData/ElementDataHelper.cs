/*
 * Turns an XML description of elements into an ElementData tree and walks that tree to gather what
 * it refers to. Parse loads the text and ParseElement recurses: attributes go into each object's
 * indexer, and children named element, item, action or event become child objects, while other
 * nodes are passed over. The public walkers visit a tree depth first, parent before children,
 * appending to lists. CollectFiles has four forms; the list-filling ones share one set of type
 * rules and leave the lists to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RendaDex.Media.Model.ProgramData
{
	/// <summary>
	/// ElementData帮助。
	/// </summary>
	public static class ElementDataHelper
	{ // 目前只解析了必要的属性。
		/// <summary>
		/// 将XML解析成ElementData
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static ElementData Parse(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// Malformed XML makes LoadXml throw XmlException; nothing here catches it.
			doc.LoadXml(xml);
			// The root element is parsed; a leading XML declaration or comment is passed over.
			ElementData ret = ParseElement(doc.DocumentElement);
			return ret;
		}

		/// <summary>
		/// 将element类型的XmlNode解析成ElementData
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private static ElementData ParseElement(XmlNode node)
		{
			ElementData ret = new ElementData();
			// OuterXml includes the whole subtree, so each nested ElementData repeats markup
			// already held by its ancestors.
			ret.Content = node.OuterXml;
			// Well-formed XML cannot repeat an attribute name, so each key is set once.
			foreach (XmlAttribute item in node.Attributes)
			{ // 读取属性
				ret[item.Name] = item.Value;
			}
			// Names are matched exactly and case-sensitively; text, comment and other-named child
			// nodes add nothing.
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{ // 读取子元素
				XmlNode childNode = node.ChildNodes[i];
				if (childNode.Name == "item")
				{
					ItemData childData = ParseItem(childNode);
					if (childData != null)
					{
						ret.Items.Add(childData);
					}
				}
				else if (childNode.Name == "element")
				{
					ElementData childData = ParseElement(childNode);
					if (childData != null)
					{
						ret.Elements.Add(childData);
					}
				}
				else if (childNode.Name == "action")
				{
					ActionData childData = ParseAction(childNode);
					if (childData != null)
					{
						ret.Actions.Add(childData);
					}
				}
				else if (childNode.Name == "event")
				{
					EventData childData = ParseEvent(childNode);
					if (childData != null)
					{
						ret.Events.Add(childData);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Maps each item id to the id of the element directly holding it, across the whole tree;
		/// items inside actions or events are not looked at. For element e1 holding item i1 and
		/// child element e2 also holding item i1, the result is {i1: e1}, because the parent is
		/// visited first and a key already present is kept.
		/// </summary>
		public static Dictionary<string, string> GetAllElementItemByElementData(ElementData elementData)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			GetElementItem(elementData, dict);
			return dict;
		}


		private static void GetElementItem(ElementData elementData, Dictionary<string, string> dict)
		{
			foreach (ItemData item in elementData.Items)
			{
				// Both ids must be non-empty; an element without an id contributes none of its own
				// items, though its children are still walked.
				if (!string.IsNullOrEmpty(item["id"]) && !string.IsNullOrEmpty(elementData["id"]))
				{
					if (!dict.ContainsKey(item["id"]))
					{
						dict.Add(item["id"], elementData["id"]);
					}
				}
			}
			foreach (ElementData element in elementData.Elements)
			{
				GetElementItem(element, dict);
			}
		}



		/// <summary>
		/// 将event类型的XmlNode解析成EventData
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private static EventData ParseEvent(XmlNode node)
		{
			EventData ret = new EventData();
			foreach (XmlAttribute item in node.Attributes)
			{ // 读取属性
				ret[item.Name] = item.Value;
			}
			// Events keep only action children; items placed directly inside an event are ignored.
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{ // 读取子元素
				XmlNode childNode = node.ChildNodes[i];
				if (childNode.Name == "action")
				{
					ActionData childData = ParseAction(childNode);
					if (childData != null)
					{
						ret.Actions.Add(childData);
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// 将action类型的XmlNode解析成ActionData
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private static ActionData ParseAction(XmlNode node)
		{
			ActionData ret = new ActionData();
			foreach (XmlAttribute item in node.Attributes)
			{ // 读取属性
				ret[item.Name] = item.Value;
			}

			for (int i = 0; i < node.ChildNodes.Count; i++)
			{ // 读取子元素
				XmlNode childNode = node.ChildNodes[i];
				if (childNode.Name == "item")
				{
					ItemData childData = ParseItem(childNode);
					if (childData != null)
					{
						ret.Items.Add(childData);
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// 将item类型的XmlNode解析成ItemData
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private static ItemData ParseItem(XmlNode node)
		{
			ItemData ret = new ItemData();
			foreach (XmlAttribute item in node.Attributes)
			{
				ret[item.Name] = item.Value;
			}
			return ret;
		}

		/// <summary>
		/// Returns every non-empty item src in the tree plus background images: background for
		/// container and throughscreenregion, background_up and background_down for
		/// taketicketbutton. Duplicates are kept in depth-first order, and unlike the list-filling
		/// forms, items are read for every type.
		/// </summary>
		public static List<string> CollectFiles(ElementData data)
		{
			List<string> ret = new List<string>();
			foreach (ItemData item in data.Items)
			{ // 读取属性
				if (!string.IsNullOrEmpty(item["src"]))
				{
					ret.Add(item["src"]);
				}
			}
			if ("container" == data["type"]
				|| "throughscreenregion" == data["type"])
			{
				string background = data["background"];
				if (!string.IsNullOrEmpty(data["background"]))
				{
					ret.Add(background);
				}
			}
			else if ("taketicketbutton" == data["type"])
			{
				string background = data["background_up"];
				if (!string.IsNullOrEmpty(background))
				{
					ret.Add(background);
				}
				background = data["background_down"];
				if (!string.IsNullOrEmpty(background))
				{
					ret.Add(background);
				}
			}
			foreach (ElementData item in data.Elements)
			{ // 读取子元素
				List<string> temp = CollectFiles(item);
				ret.AddRange(temp);
			}

			return ret;
		}


		/// <summary>
		/// Sorts references by element type: document, application and web items yield directories,
		/// every other type except taketicketbutton yields item files, and container or
		/// throughscreenregion then adds its background. Results are appended to the caller's
		/// lists, which are never cleared, so duplicates stay.
		/// </summary>
		public static void CollectFiles(List<string> files, List<string> directories, ElementData data)
		{
			string type = data["type"];
			if ("document" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
                        // The directory name is src with .convert appended, e.g. "a.pdf" gives
                        // "a.pdf.convert".
                        directories.Add(src + ".convert");
					}
				}
			}
			else if ("application" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						// Backslashes become slashes first so LastIndexOf finds the folder either
						// way: "apps\game\run.exe" gives "apps/game".
						src = src.Replace("\\", "/");
						// A path with no slash gives an empty string.
						src = src.Substring(0, Math.Max(0, src.LastIndexOf("/")));
						directories.Add(src);
					}
				}
			}
			else if ("web" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["url"];
					if (!string.IsNullOrEmpty(src))
					{
						src = src.Replace("\\", "/");
						if (src.StartsWith("/"))
						{
							src = src.Substring(0, src.LastIndexOf("/"));
							directories.Add(src);
						}
					}
				}
			}
			else if ("taketicketbutton" == type)
			{
				// For this type item srcs are skipped and only the two button images count.
				string background = data["background_up"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
				background = data["background_down"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
			}
			else
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						files.Add(src);
					}
				}
			}
			// These types also pass through the else branch above, so their item srcs come first
			// and then their background.
			if ("container" == type || "throughscreenregion" == type)
			{
				string background = data["background"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
			}
			foreach (ElementData item in data.Elements)
			{ // 读取子元素
				// Recursion passes the same lists, so children's results land after the parent's.
				CollectFiles(files, directories, item);
			}
		}

		/// <summary>
		/// Same walk as the string version, but each file carries its resourceID (0 for a
		/// taketicketbutton's images).
		/// </summary>
		public static void CollectFiles(List<DownloadResourceItem> files, List<string> directories, ElementData data)
		{
			string type = data["type"];
			if ("document" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						directories.Add(src + ".convert");
					}
				}
			}
			else if ("application" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						src = src.Replace("\\", "/");
						src = src.Substring(0, Math.Max(0, src.LastIndexOf("/")));
						directories.Add(src);
					}
				}
			}
			else if ("web" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["url"];
					if (!string.IsNullOrEmpty(src))
					{
						src = src.Replace("\\", "/");
						if (src.StartsWith("/"))
						{
							src = src.Substring(0, src.LastIndexOf("/"));
							directories.Add(src);
						}
					}
				}
			}
			else if ("taketicketbutton" == type)
			{
				string background = data["background_up"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(new DownloadResourceItem(0, background));
				}
				background = data["background_down"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(new DownloadResourceItem(0, background));
				}
			}
			else
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					// TryParse leaves resourceID at 0 when the attribute is missing or not a
					// number, so such files carry 0.
					long resourceID = 0;
					string id = item["resourceID"];
					long.TryParse(id, out resourceID);
					if (!string.IsNullOrEmpty(src))
					{
						DownloadResourceItem res = new DownloadResourceItem(resourceID, src);
						files.Add(res);
					}
				}
			}
			if ("container" == type || "throughscreenregion" == type)
			{
				string background = data["background"];
				if (!string.IsNullOrEmpty(background))
				{
					long resourceID = 0;
					// The background's number comes from the element's own resourceID attribute,
					// not from any item.
					string id = data["resourceID"];
					long.TryParse(id, out resourceID);
					DownloadResourceItem res = new DownloadResourceItem(resourceID, background);
					files.Add(res);
				}
			}
			foreach (ElementData item in data.Elements)
			{ // 读取子元素
				CollectFiles(files, directories, item);
			}
		}


		/// <summary>
		/// Same rules as the two-list form, plus electronicmap, whose items are not read into
		/// files.
		/// </summary>
		public static void CollectFiles(List<string> files, List<string> directories, List<string> datasources, ElementData data)
		{
			string type = data["type"];
			if ("document" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
                        directories.Add(src + ".convert");
					}
				}
			}
			else if ("application" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						src = src.Replace("\\", "/");
						src = src.Substring(0, Math.Max(0, src.LastIndexOf("/")));
						directories.Add(src);
					}
				}
			}
			else if ("web" == type)
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["url"];
					if (!string.IsNullOrEmpty(src))
					{
						src = src.Replace("\\", "/");
						if (src.StartsWith("/"))
						{
							src = src.Substring(0, src.LastIndexOf("/"));
							directories.Add(src);
						}
					}
				}
			}
			else if ("taketicketbutton" == type)
			{
				string background = data["background_up"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
				background = data["background_down"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
			}
			else if ("electronicmap" == type)
			{
				// A missing attribute reads as null, which concatenates as empty, so the entry is
				// just "map:" or "store:".
				datasources.Add("map:" + data["mapDataSource"]);
				datasources.Add("store:" + data["storeDataSource"]);
			}
			else
			{
				foreach (ItemData item in data.Items)
				{ // 读取属性
					string src = item["src"];
					if (!string.IsNullOrEmpty(src))
					{
						files.Add(src);
					}
				}
			}
			if ("container" == type || "throughscreenregion" == type)
			{
				string background = data["background"];
				if (!string.IsNullOrEmpty(background))
				{
					files.Add(background);
				}
			}
			foreach (ElementData item in data.Elements)
			{ // 读取子元素
				CollectFiles(files, directories, datasources, item);
			}
		}

		/// <summary>
		/// Collects adListId from every element whose type is adarea in any letter case, depth
		/// first; a missing adListId adds null. Every element in the tree needs a type attribute,
		/// since ToLower is called on it.
		/// </summary>
		public static List<string> CollectAdvertiseId(ElementData data)
		{
			List<string> retList = new List<string>();
			string type = data["type"];
			if ("adarea".Equals(type.ToLower()))
			{
				retList.Add(data["adListId"]);
			}
			foreach (ElementData item in data.Elements)
			{ // 读取子元素
				retList.AddRange(CollectAdvertiseId(item));
			}
			return retList;
		}

	}

	/// <summary>
	/// Pairs a file path with its resource number; CollectFiles uses 0 where no number was parsed.
	/// </summary>
	public class DownloadResourceItem
	{
		public DownloadResourceItem(long res, string filepath)
		{
			resourceID = res;
			file = filepath;
		}
		public long resourceID { get; set; }
		public string file { get; set; }

		public static List<DownloadResourceItem> GetListFromProgram(RendaDex.Media.Model.DB.ProgramModel mode)
		{
			List<DownloadResourceItem> resourceIdList = new List<DownloadResourceItem>();

			return resourceIdList;
		}
	}
}
