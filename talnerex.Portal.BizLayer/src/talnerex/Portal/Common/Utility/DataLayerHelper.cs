using System;
using System.Data;
using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.Portal.Common.Utility
{
	/// <summary>
	/// Data layer shortcuts of the portal lists.
	/// </summary>
	public static class DataLayerHelper
	{
		/// <summary>
		/// Number of fragments of the class that match the where expression (all with none); the
		/// paged lists ask it when a page is full.
		/// </summary>
		public static int GetTotalCount(Guid classId, string where)
		{
			DataTable table = FragmentRequestBase.SimpleLoad(classId, "COUNT(base.*) AS Result", where);
			return table.Rows.Count > 0 ? ConvertHelper.ParseInt(table.Rows[0]["Result"], 0) : 0;
		}

		/// <summary>
		/// The same number for a where expression that names ASQL parameters, with their values.
		/// </summary>
		public static int GetTotalCount(Guid classId, string where, AsqlParameterCollection parameters)
		{
			var request = new FragmentRequestBase(classId, ColumnSelectOption.List, "COUNT(base.*) AS Result")
				{ Where = where, SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true };
			request.AsqlParameters.AddRange(parameters);
			request.Load();
			DataTable table = request.DataSet.Tables[0];
			return table.Rows.Count > 0 ? ConvertHelper.ParseInt(table.Rows[0]["Result"], 0) : 0;
		}

		/// <summary>
		/// The schema attribute of a class by name (its precision, scale ...); null for an unknown class or attribute.
		/// </summary>
		public static SPSReaderAttribute GetSchemaAttribute(string className, string attributeName)
		{
			return SPSDataEngineSchemaReader.ClassGetReaderAttribute(className, attributeName);
		}
	}
}
