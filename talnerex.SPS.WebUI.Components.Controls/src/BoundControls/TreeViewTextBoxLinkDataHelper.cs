/*
 * Finds the ancestors of a tree node by following each row's parent reference, then fills the
 * caller's lists root-first with node IDs and display texts. With a branch filter it loads all
 * candidate rows in one query and walks them in memory; without one it runs one query per level
 * through PrepareNewSequence. Both queries alias their columns as ID, ParentNode and NodeName,
 * which the walk reads by those names.
 */
using System;
using System.Collections.Generic;

using System.Data;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class TreeViewTextBoxLinkDataHelper
	{
		public static Guid[] PrepareTreeViewSequence(Guid fragmentId, List<Guid> spsFragmentIDs, List<string> spsDisplaysText, 
			string nodeNameExpression, string parentNameExpression, string spsClassStruct, string nodeFilterExpression, string branchFilterExpression)
		{
			spsFragmentIDs.Clear();
			spsDisplaysText.Clear();
			List<DataRow> dataSequence = new List<DataRow>();
			Guid spsObjectClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(spsClassStruct);

			if (!string.IsNullOrEmpty(branchFilterExpression))
			{
				GetBranchRowsForLeaf(dataSequence, fragmentId, nodeNameExpression, parentNameExpression, spsObjectClassId, branchFilterExpression);
			}
			else
			{
				DataRowCollection dataSequenceRows;
				// Example: leaf C has parent B, and B has parent A, whose ParentNode is empty; the
				// queries find C, B and A in turn, and the loop stops once fragmentId becomes
				// empty.
				while ((dataSequenceRows = PrepareNewSequence(fragmentId, nodeNameExpression, parentNameExpression, spsObjectClassId, nodeFilterExpression)) != null)
				{
					foreach (DataRow dataRow in dataSequenceRows)
					{
						dataSequence.Add(dataRow);
						fragmentId = ConvertHelper.ParseGuid(dataRow["ParentNode"], Guid.Empty);
					}

					if (fragmentId == Guid.Empty)
					{
						break;
					}
					// A lookup that finds no row leaves fragmentId unchanged, so the walk records
					// an empty display text and stops instead of repeating the same query.
					if (dataSequenceRows.Count == 0)
					{
						spsDisplaysText.Add(string.Empty);
						break;
					}
				}
			}

			if (dataSequence.Count > 0)
			{
				// Rows were collected leaf-first, so reading them backwards yields root-first
				// order, A, B, C in the example.
				for (int i = dataSequence.Count; i > 0; i--)
				{
					spsFragmentIDs.Add(ConvertHelper.ParseGuid(dataSequence[i - 1]["ID"], Guid.Empty));
					spsDisplaysText.Add(dataSequence[i - 1]["NodeName"].ToString());
				}
				return spsFragmentIDs.ToArray();
			}
			// With no rows found, the result is the last ID the walk reached, which is the
			// original ID if the first lookup found nothing.
			return new Guid[] { fragmentId };
		}

		private static void GetBranchRowsForLeaf(List<DataRow> dataSequence, Guid fragmentId, string nodeNameExpression, string parentExpression, Guid objectClassId, string branchFilterExpression)
		{
			string expressions = string.Format("ID AS ID, {0} As ParentNode, {1} AS NodeName", parentExpression, nodeNameExpression);
			// The branch filter is a format string whose {0} receives the leaf ID.
			string whereClause = string.Format(branchFilterExpression, fragmentId);
			DataTable rows = FragmentRequestBase.SimpleLoad(objectClassId, expressions, whereClause);

			Dictionary<Guid, DataRow> dict = new Dictionary<Guid, DataRow>();
			foreach (DataRow row in rows.Rows)
			{
				Guid id = ConvertHelper.ParseGuid(row["ID"]);
				// Dictionary.Add throws on a repeated ID, so the loaded rows must have distinct
				// IDs.
				dict.Add(id, row);
			}

			// The walk stops at an empty parent or at the first parent not among the loaded rows.
			while (fragmentId != Guid.Empty)
			{
				DataRow row = null;
				if (dict.TryGetValue(fragmentId, out row))
				{
					fragmentId = ConvertHelper.ParseGuid(row["ParentNode"], Guid.Empty);
					dataSequence.Add(row);
				}
				else
				{
					fragmentId = Guid.Empty;
				}
			}
		}

		private static DataRowCollection PrepareNewSequence(Guid fragmentId, string nodeNameExpression, string parentNameExpression, Guid objectClassId, string nodeFilterExpression)
		{
			try
			{
				string whereClause = !String.IsNullOrEmpty(nodeFilterExpression) ? String.Format("{0} and ID='{1}'", nodeFilterExpression, fragmentId) : String.Format("ID='{0}'", fragmentId);
				String expressions = String.Format("ID AS ID, {0} AS ParentNode, {1} AS NodeName", parentNameExpression, nodeNameExpression);
				FragmentRequestBase request = new FragmentRequestBase(objectClassId, ColumnSelectOption.OnlySpecifiedColumns, expressions, 0, 0, new string[] { "NodeName", "ASC" });
				if (!string.IsNullOrEmpty(whereClause))
				{
					request.Where = whereClause;
				}
				request.Load();
				return request.DataSet.Tables[0].Rows;
			}
			catch (Exception ex)
			{
				// Any failure building or running the query surfaces as this exception, with the
				// original kept as its inner exception.
				throw new Exception("Incorrect dynamic structure description.", ex);
			}
		}
	}
}
