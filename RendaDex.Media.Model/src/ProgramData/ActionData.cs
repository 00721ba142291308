/*
 * Holds one parsed action: its attributes as string pairs in a Hashtable and the items nested
 * under it.
 */
using System.Collections;
using System.Collections.Generic;

namespace RendaDex.Media.Model.ProgramData
{
	/// <summary>
	/// 演出数据——动作数据
	/// </summary>
	public sealed class ActionData
	{
		/// <summary>
		/// 哈希表，用于存储动作的原始数据。
		/// </summary>
		private Hashtable hash = new Hashtable();
		/// <summary>
		/// 演出数据_
		/// </summary>
		private List<ItemData> items = new List<ItemData>();

		public string this[string key]
		{
			get
			{
				// Hashtable yields null for a missing key, so an absent attribute and a non-string
				// value both read as null.
				object obj = this.hash[key];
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
				this.hash[key] = value;
			}
		}

		public Hashtable Hash
		{
			get
			{
				return this.hash;
			}
		}

		public List<ItemData> Items
		{
			get
			{
				return items;
			}
		}
	}
}
