using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	/// <summary>
	/// Checks on the elements (SPSArticleGroupClassArticle) of a combined service.
	/// </summary>
	public static class ServiceSetHelper
	{
		/// <summary>
		/// An element can provide the target of another element's service when it is a live,
		/// mandatory element of the same combined service (so it is always booked with it) and
		/// holds another service.
		/// </summary>
		public static bool IsValidTargetProvider(SPSObject combinedService, Guid providerElementId, Guid subscriberServiceId)
		{
			DataTable elements = combinedService.ObjectDataSet.Tables["SPSArticleGroupClassArticle"];
			return elements != null && elements.Rows.Cast<DataRow>().Any(r =>
				r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached
				&& ConvertHelper.ParseGuid(r["ID"], Guid.Empty) == providerElementId
				&& ConvertHelper.ParseInt(r["IsMandatory"], 0) == 1
				&& ConvertHelper.ParseGuid(r["Article"], Guid.Empty) != subscriberServiceId);
		}
	}
}
