/*
 * Builds a DataTable named OrdersData from OrderDetailsInfo objects, using a fixed list that maps
 * columns to properties. GetPropertiesMapping sets the column names, types and order.
 * ConvertToDataTable creates one column per mapping, optionally sorts the default view, and then
 * fills one row per order by finding each mapped property through reflection. The TypeID column
 * has no source property and always gets PortalConsts.OrderTypeID.
 */
namespace talnerex.Portal.UI.Components.DataTableConverters
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Reflection;
	using talnerex.Portal.Common.DataContracts;
	using talnerex.Portal.UI.ExtensioMethods;
	using talnerex.SPS.Contracts.Portal.DataContracts;

	/// <summary>
	/// The implementation of the load orders table converter
	/// </summary>
	internal class OrderDetailsInfoTableConverter
	{
		/// <summary>
		/// The array order fixes both the column order and the position of each value in a row. A
		/// dotted PropertyName such as Costs.Total names a nested value, and an empty one means the
		/// column is filled in ConvertToDataTable.
		/// </summary>
		private static PropertyMapping[] GetPropertiesMapping()
		{
			return new[]
			{
				new PropertyMapping {ColumnName = "Id", ColumnType = typeof (Guid), PropertyName = "OrderId"},
				new PropertyMapping {ColumnName = "Expression-ObjectId", ColumnType = typeof (Guid), PropertyName = "OrderObjectId"},
				new PropertyMapping {ColumnName = "TicketNumber", ColumnType = typeof (string), PropertyName = "TicketNumber"},
				new PropertyMapping {ColumnName = "OrderType", ColumnType = typeof (Int32), PropertyName = "OrderType"},
				new PropertyMapping {ColumnName = "TypeDisplayString", ColumnType = typeof (string), PropertyName = "OrderTypeDisplayString"},
				new PropertyMapping {ColumnName = "SubmittedDate", ColumnType = typeof (DateTime), PropertyName = "CreatedDate"},
				new PropertyMapping {ColumnName = "RequestorDisplayString", ColumnType = typeof (string), PropertyName = "RequesterName"},
				new PropertyMapping {ColumnName = "RecipientDisplayString", ColumnType = typeof (string), PropertyName = "RecipientName"},
				new PropertyMapping {ColumnName = "OrderState", ColumnType = typeof (int), PropertyName = "State"},
				new PropertyMapping {ColumnName = "StateDisplayString", ColumnType = typeof (string), PropertyName = "StateDisplayString"},
				new PropertyMapping {ColumnName = "OrderTotalAmount", ColumnType = typeof (decimal), PropertyName = "Costs.Total"},
				new PropertyMapping {ColumnName = "RequestFor", ColumnType = typeof (Guid), PropertyName = "RecipientID"},
				new PropertyMapping {ColumnName = "Requestor", ColumnType = typeof (Guid), PropertyName = "RequestorID"},
				new PropertyMapping {ColumnName = "ApprovalTaskObjID", ColumnType = typeof (Guid), PropertyName = "ApprovalTaskObjId"},
				new PropertyMapping {ColumnName = "TypeID", ColumnType = typeof (Guid), PropertyName = ""}
			};

		}
		/// <summary>
		/// Converts to data table.
		/// </summary>
		/// <param name="orders">The orders.</param>
		public static DataTable ConvertToDataTable(IEnumerable<OrderDetailsInfo> orders)
		{
			return ConvertToDataTable(orders, null);
		}

		/// <summary>
		/// A null or empty sort leaves the default view unsorted. A null orders sequence throws
		/// when the foreach enumerates it.
		/// </summary>
		public static DataTable ConvertToDataTable(IEnumerable<OrderDetailsInfo> orders, string sort)
		{
			PropertyMapping[] mapping = GetPropertiesMapping();

			var propInfo = typeof(OrderDetailsInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);
			DataTable result = new DataTable("OrdersData");
			foreach (var column in mapping)
			{
				result.Columns.Add(column.ColumnName, column.ColumnType);
			}
			if (!string.IsNullOrEmpty(sort))
			{
				// The sort affects only DefaultView; the Rows collection keeps the order in which
				// the orders are enumerated.
				result.DefaultView.Sort = sort;
			}

			foreach (var order in orders)
			{
				object[] cols = new object[mapping.Count()];
				int i = 0;
				foreach (var prop in mapping)
				{
					// For Costs.Total, Split gives Costs and Total, so the match is the Costs
					// property, and the value is then read with the full dotted path. When no
					// property matches, as with the empty TypeID name, the slot stays null.
					PropertyInfo pi = propInfo.ToList().Find(p =>
					{
						string[] props = prop.PropertyName.Split('.');
						return p.Name == prop.PropertyName || (props.Length > 1 && p.Name == props[0]);
					});

					if (pi != null)
					{
						cols[i] = order.GetPropertyValue(prop.PropertyName);
					}

					// This check comes after the lookup, so TypeID gets the constant whatever the
					// lookup produced.
					if (prop.ColumnName == "TypeID")
					{
						cols[i] = PortalConsts.OrderTypeID;
					}
					i++;
				}
				result.Rows.Add(cols);
			}
			return result;
		}
	}
}
