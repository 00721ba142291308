/*
 * One node of a parsed element tree: the element's raw markup, its attributes by name, and lists
 * of items, child elements, actions and events, all created empty so callers can add to them at
 * once.
 */
using System.Collections;
using System.Collections.Generic;

namespace RendaDex.Media.Model.ProgramData
{
	/// <summary>
	/// 演出数据——元素数据
	/// </summary>
	public sealed class ElementData
	{
		private string content;

		/// <summary>
		/// Raw markup as read; changing it does not rebuild the attributes or lists held beside it.
		/// </summary>
		public string Content
		{
			get { return content; }
			set { content = value; }
		}

		/// <summary>
		/// 哈希表，用于存储元素的原始数据。
		/// </summary>
		private Hashtable hash = new Hashtable();
		/// <summary>
		/// 采集信息
		/// </summary>
		private List<ItemData> items = new List<ItemData>();
		/// <summary>
		/// 子元素
		/// </summary>
		private List<ElementData> elements = new List<ElementData>();
		private List<ActionData> actions = new List<ActionData>();
		/// <summary>
		/// 事件
		/// </summary>
		private List<EventData> events = new List<EventData>();

		public string this[string key]
		{
			get
			{
				// Reads null when the attribute is missing or holds a non-string value.
				object obj = hash[key];
				if (obj is string)
				{
					return obj as string;
				}
				else
				{
					return null;
				}
			}
			set
			{
				hash[key] = value;
			}
		}

		public List<ItemData> Items
		{
			get { return items; }
		}

		public List<ElementData> Elements
		{
			get
			{
				return elements;
			}
		}

		public List<ActionData> Actions
		{
			get
			{
				return actions;
			}
		}

		public List<EventData> Events
		{
			get
			{
				return events;
			}
		}
	}
}
