/*
 * Loads the grid layout rows stored for one class schema and reduces them to the default layouts.
 * GetLatestIsDefaultVersion queries the layout table for the class, then PrepareSelectedData
 * collects the distinct layout names, keeps one row per name and finally keeps only rows flagged
 * IsDefault. Null is returned when the query finds nothing or when no kept row is marked default.
 */
using System.Data;
using System.Collections.Generic;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[System.Obsolete("Need to be removed because there is no versions for grid layout anymore")]
	public class GridLayoutVersionHelper
	{
		private System.Guid _classID;

		public GridLayoutVersionHelper(System.Guid classID)
		{
			_classID = classID;
		}

		/// <summary>
		/// Returns null rather than an empty table when the class has no layout rows.
		/// </summary>
		public DataTable GetLatestIsDefaultVersion()
		{
			FragmentRequestList request = LoadFragment(new RequestItem("SPSContentClassGridLayoutBase", string.Format("ClassSchemaID = '{0}'", _classID), ""));
			if (request.ListDataSet.Tables[0].Rows.Count > 0)
			{
				DataTable resultData = PrepareSelectedData(request.ListDataSet.Tables[0]);
				if (resultData == null)
					return null;
				return resultData;
			}
			else
				return null;
		}

		protected static FragmentRequestList LoadFragment(IRequest itemCause)
		{
			return LoadFragment(itemCause, null);
		}

		/// <summary>
		/// Builds a one-request list for every column plus the request's additional columns and its
		/// where clause, and loads it inside the transaction when one is supplied.
		/// </summary>
		protected static FragmentRequestList LoadFragment(IRequest itemCause, SPSTransaction transaction)
		{
			FragmentRequestList reqList = new FragmentRequestList();
			FragmentRequestBase frb = new FragmentRequestBase(itemCause.SPSObjectName, ColumnSelectOption.All, itemCause.SPSAdditionalColumns);
			frb.Where = itemCause.SPSWhere;
			reqList.Add(frb);
			if (transaction != null)
				reqList.Load(transaction);
			else
				reqList.Load();
			return reqList;
		}

		private DataTable PrepareSelectedData(DataTable table)
		{
			List<string> availableGridLayouts = GetAvailableGridLayouts(table);
			DataTable resultTable = GetLatestVersions(table, availableGridLayouts);
			if (resultTable == null)
				return null;

			return GetDefaultGridLayout(resultTable);
		}

		/// <summary>
		/// Collects each distinct, non-empty value of the Name column in row order, so rows "A",
		/// "", "A", "B" give ["A", "B"].
		/// </summary>
		private static List<string> GetAvailableGridLayouts(DataTable table)
		{
			List<string> layouts = new List<string>();
			if (!table.Columns.Contains("Name"))
				return null;

			foreach (DataRow row in table.Rows)
			{
				string layoutName = row["Name"].ToString();

				if (string.IsNullOrEmpty(layoutName) || layouts.Contains(layoutName))
					continue;

				layouts.Add(layoutName);
			}
			return layouts;
		}

		/// <summary>
		/// The result keeps the source schema through Clone, and holds the first row Select returns
		/// for each name, one row per layout name.
		/// </summary>
		private DataTable GetLatestVersions(DataTable table, List<string> gridLayouts)
		{
			DataTable resultTable = table.Clone();

			foreach (string layout in gridLayouts)
			{
				// Single quotes are doubled so a name such as O'Neil stays a valid filter literal.
				DataRow[] rows = table.Select(string.Format("Name = '{0}'", layout.Replace("'", "''")));

				if ((rows == null) || (rows.Length == 0))
					continue;

				resultTable.ImportRow(rows[0]);
			}
			return resultTable;
		}

		/// <summary>
		/// Copies every row with IsDefault = 1 into an empty clone, and returns null when none
		/// match.
		/// </summary>
		private DataTable GetDefaultGridLayout(DataTable table)
		{
			DataTable resultTable = table.Clone();
			DataRow[] rows = table.Select("IsDefault = 1");
			if ((rows == null) || (rows.Length == 0))
				return null;

			foreach (DataRow row in rows)
			{
				resultTable.ImportRow(row);
			}
			return resultTable;
		}
	}
}
