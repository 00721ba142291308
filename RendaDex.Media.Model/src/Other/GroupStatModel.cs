/*
 * Per-group device counts; OfflineCount is not stored but computed as TotalCount minus
 * OnlineCount, so 10 total and 7 online gives 3.
 */
using System;

namespace RendaDex.Media.Model.Other
{
    [Serializable]
	public class GroupStatModel
	{
		public GroupStatModel()
		{
		}
		public string Id
		{
			get;
			set;
		}
		public string ParentId
		{
			get;
			set;
		}
		public string Name
		{
			get;
			set;
		}
		public string Code
		{
			get;
			set;
		}
		public int TotalCount
		{
			get;
			set;
		}
		public int OnlineCount
		{
			get;
			set;
		}
		public int OfflineCount
		{
			get
			{
				return this.TotalCount - this.OnlineCount;
			}
		}
	}
}
