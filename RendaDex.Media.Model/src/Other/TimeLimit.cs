/*
 * Holds a start and an end DateTime; nothing here checks that the start comes first.
 */
using System;

namespace RendaDex.Media.Model.Other
{
	public class TimeLimit
	{
		public System.DateTime StartTime { get; set; }
		public System.DateTime EndTime { get; set; }

	}
}
