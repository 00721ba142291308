/*
 * Holds a titled table of strings: titles, notes, column headers, rows as lists of cells, a source
 * string and a deadline. Every field starts as an empty string or empty list rather than null, and
 * nothing here ties a row's length to the number of columns. The four constant file names ending
 * in .thd are not read by this class.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.Other
{
	public class SWDataTableModel
	{
		public SWDataTableModel() { }

		public const string RMBSAVERATE = "RMBSaverate.thd";
		public const string RMBLOANRATE = "RMBLoanrate.thd";
		public const string FESAVERATE = "FESaverate.thd";
		public const string FESALERATE = "FESalerate.thd";
		

		public string MainTitle
		{
			get { return mainTitle; }
			set { mainTitle = value; }
		}

		public string SubTitle
		{
			get { return subTitle; }
			set { subTitle = value; }
		}

		public string Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		public List<string> Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		public List<List<string>> Rows
		{
			get { return rows; }
			set { rows = value; }
		}

		public string Src
		{
			get { return src; }
			set { src = value; }
		}

		public DateTime Deadline
		{
			get { return deadline; }
			set { deadline = value; }
		}

		string mainTitle = string.Empty;
		string subTitle = string.Empty;
		string notes = string.Empty;
		List<string> columns = new List<string>();
		List<List<string>> rows = new List<List<string>>();
		/// <summary>
		/// Set when the object is constructed, so an instance whose deadline is never set reports
		/// its creation time.
		/// </summary>
		DateTime deadline = DateTime.Now;
		string src = string.Empty;
	}
}
