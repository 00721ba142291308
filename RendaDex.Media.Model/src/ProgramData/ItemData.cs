/*
 * Holds one item's attributes as string pairs; reading a missing key, or a non-string value, gives
 * null.
 */
using System.Collections;

namespace RendaDex.Media.Model.ProgramData
{
	public sealed class ItemData
	{
		private Hashtable hash = new Hashtable();

		public string this[string key]
		{
			get
			{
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
	}
}
