using System;
using System.Data;
using System.Text;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Common.Extensions
{
	/// <summary>
	/// Reading data row values and joining filter conditions.
	/// </summary>
	public static class ConvertExtensions
	{
		/// <summary>
		/// The value of the row's column as int; NULL gives the default.
		/// </summary>
		public static int ParseInt(this DataRow row, string column, int defaultValue = 0)
		{
			return ConvertHelper.ParseInt(row[column], defaultValue);
		}

		public static string ParseString(this DataRow row, string column)
		{
			return ConvertHelper.ParseString(row[column], string.Empty);
		}

		/// <summary>
		/// Adds the filter with AND; an empty filter adds nothing.
		/// </summary>
		public static StringBuilder AppendFilterWithAndClause(this StringBuilder where, string filter)
		{
			if (!string.IsNullOrEmpty(filter))
			{
				if (where.Length > 0)
				{
					where.Append(" AND ");
				}
				where.Append("(").Append(filter).Append(")");
			}
			return where;
		}

		/// <summary>
		/// The condition and the filter joined with AND; an empty part is left out.
		/// </summary>
		public static string AppendFilterWithAndClause(this string where, string filter)
		{
			return new StringBuilder(where ?? string.Empty).AppendFilterWithAndClause(filter).ToString();
		}
	}
}
