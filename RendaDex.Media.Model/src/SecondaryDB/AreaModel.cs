/*
 * Describes one area in a tree: identity, names, a url, a level, CityX and CityY as strings and a
 * collect flag. Parent and child are linked two ways, by ParentId and by the Children list, but
 * nothing here keeps the two in step.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.SecondaryDB
{
	public class AreaModel
	{
		private string id = string.Empty;
		private string parentId = string.Empty;
		private string name = string.Empty;
		private string displayName = string.Empty;
		private string url = string.Empty;
		private int level = 0;
		private string cityX = string.Empty;
		private string cityY = string.Empty;
		private bool shouldCollect = false;

		/// <summary>
		/// Starts empty, so Children is never null unless the setter is given null.
		/// </summary>
		private List<AreaModel> children = new List<AreaModel>();

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public string ParentId
		{
			get { return parentId; }
			set { parentId = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		public string CityX
		{
			get { return cityX; }
			set { cityX = value; }
		}

		public string CityY
		{
			get { return cityY; }
			set { cityY = value; }
		}

		public bool ShouldCollect
		{
			get { return shouldCollect; }
			set { shouldCollect = value; }
		}

		public List<AreaModel> Children
		{
			get { return children; }
			set { children = value; }
		}
	}
}
