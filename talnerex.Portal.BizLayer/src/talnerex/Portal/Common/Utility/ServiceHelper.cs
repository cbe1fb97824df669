using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.Common.Utility
{
	/// <summary>
	/// Services as the service dialog edits them.
	/// </summary>
	public static class ServiceHelper
	{
		/// <summary>
		/// Fills a new service (the dialog's unsaved object) with the data of an existing one, walked
		/// as SPSObject.CreateCopy walks an object: a single fragment of a class takes the source's
		/// values into the new service's own row (its keys kept); other fragments and the language
		/// rows are added as new rows under the new service. Classes the new service does not hold
		/// are left out.
		/// </summary>
		public static void DuplicateServiceItem(SPSObject service, Guid sourceServiceId)
		{
			var request = new ObjectRequest(service.TypeID, sourceServiceId) { GetAllCultures = true };
			request.Load();
			// A service that is gone (or not readable) leaves the new service blank, as the dialog's other misses do.
			if (!request.SpsObject.IsEmpty)
				CopyChildRows(request.SpsObject.TypeClassTable.Rows[0], service.TypeClassTable.Rows[0]);
		}

		private static void CopyChildRows(DataRow sourceParent, DataRow targetParent)
		{
			foreach (DataRelation relation in sourceParent.Table.ChildRelations)
			{
				DataRelation targetRelation = targetParent.Table.ChildRelations.Cast<DataRelation>()
					.FirstOrDefault(r => r.ChildTable.TableName == relation.ChildTable.TableName);
				if (targetRelation == null)
					continue;

				string link = targetRelation.ChildColumns[0].ColumnName;
				DataRow[] sourceRows = sourceParent.GetChildRows(relation);
				DataRow[] targetRows = targetParent.GetChildRows(targetRelation);
				foreach (DataRow sourceRow in sourceRows)
				{
					bool single = sourceRows.Length == 1 && targetRows.Length == 1;
					DataRow targetRow = single ? targetRows[0] : targetRelation.ChildTable.NewRow();
					foreach (DataColumn column in sourceRow.Table.Columns)
					{
						DataColumn targetColumn = targetRow.Table.Columns[column.ColumnName];
						if (targetColumn != null && !targetColumn.ReadOnly && column.ColumnName != "ID" && column.ColumnName != link)
							targetRow[column.ColumnName] = sourceRow[column];
					}
					if (!single)
					{
						targetRow["ID"] = SequentialGuid.NewSqlGuid();
						targetRow[link] = targetParent[targetRelation.ParentColumns[0]];
						targetRelation.ChildTable.Rows.Add(targetRow);
					}
					CopyChildRows(sourceRow, targetRow);
				}
			}
		}
	}
}
