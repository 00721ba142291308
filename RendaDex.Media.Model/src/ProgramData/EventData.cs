/*
 * Holds one parsed event: its attributes as strings in a Hashtable and the actions under it; the
 * indexer reads null for a missing key or non-string value.
 */
using System.Collections;
using System.Collections.Generic;

namespace RendaDex.Media.Model.ProgramData
{
	/// <summary>
	/// 演出数据——事件数据
	/// </summary>
	public class EventData
	{
		/// <summary>
		/// 哈希表，用于存储原始数据。
		/// </summary>
		private Hashtable hash = new Hashtable();
		/// <summary>
		/// 演出数据——动作数据
		/// </summary>
		private List<ActionData> actions = new List<ActionData>();

		public string this[string key]
		{
			get
			{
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

		public List<ActionData> Actions
		{
			get
			{
				return actions;
			}
		}

	}
}
