/*
 * Builds HTML fragments for the cost part of an object-details summary. Rows are collected as
 * ObjectDetailsPrimitive entries in a plain list, with values formatted by
 * BizObjectDetailsHelper.ConvertValueToString. CreateSummaryTable then joins the rows into one
 * table string, and PublishSummaryTable adds that string to an ObjectDetailsPrimitiveCollection
 * under a clickable expand caption. GenerateCostDetails drives the whole sequence: a bold heading
 * container, a purchase table, a recurring table and a total line, all added to res.Summary in
 * that order.
 */
namespace talnerex.Portal.WebUI.Utility
{
	using System.Collections.Generic;
	using System.Text;
	using talnerex.SPS.BizLayer.ObjectDetails;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using talnerex.SPS.Engines;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Resources;
	using BizObjectDetailsHelper = talnerex.SPS.BizLayer.ObjectDetails.ObjectDetailsHelper;

	/// <summary>
	/// Builds HTML markup for the cost summary in object details.
	/// </summary>
	public class ObjectDetailsHelper
	{
		#region Public Members

		public static string CurrencySymbol { get; set; }
		#endregion

		#region Public Static Methods

		/// <summary>
		/// Shorthand for the overload below, with the bottom border turned off.
		/// </summary>
		public static void AddRowToSummaryTable(List<ObjectDetailsPrimitive> table, string caption, object value, BizObjectDetailsHelper.DetailsDataType type, string currencySymbol = null)
		{
			AddRowToSummaryTable(table, caption, value, type, false, currencySymbol);
		}

		public static void AddRowToSummaryTable(List<ObjectDetailsPrimitive> table, string caption, object value, BizObjectDetailsHelper.DetailsDataType type, bool showBorder, string currencySymbol = null)
		{
			// Each row keeps its template and two arguments: the caption fills {0} and the
			// converted value fills {1}.
			table.Add(new ObjectDetailsPrimitive(GetRowTemplate(showBorder), new object[] { caption, BizObjectDetailsHelper.ConvertValueToString(value, type, currencySymbol) }));
		}

		public static void AddRowToSummaryTable(List<ObjectDetailsPrimitive> table, string value, bool showBorder = false, bool newLine = true)
		{
			// A four-column cell spanning the table, with an optional leading line break, used as
			// a separator or free text.
			table.Add(new ObjectDetailsPrimitive("<tr><td nowrap width='100%' colspan='4'" + (showBorder ? " style ='border-bottom: 1 SOLID #EFEFEF;'" : "") + ">" + (newLine ? "<br />" : string.Empty) + "{0}</td></tr>", new object[] { value }));
		}

		/// <summary>
		/// When showBorder is true, all four cells get the same bottom-border style, so the line
		/// runs across the whole row and not just under the text.
		/// </summary>
		private static string GetRowTemplate(bool showBorder)
		{
			// The template has {0} for the caption and {1} for the formatted value, between two
			// 14-pixel spacer columns.
			return "<tr>\r\n" +
						"\t\t\t\t\t\t<td width='14'" + (showBorder ? " style ='border-bottom: 1 SOLID #EFEFEF;'" : string.Empty) + "><img width='14' height='1' src='/SPS/Images/Empty.gif'></td>\t\r\n" +
						"\t\t\t\t\t\t<td width='100%' nowrap" + (showBorder ? " style ='border-bottom: 1 SOLID #EFEFEF;'" : string.Empty) + ">{0}:</td>\r\n" +
						"\t\t\t\t\t\t<td nowrap align='right'" + (showBorder ? " style ='border-bottom: 1 SOLID #EFEFEF;'" : string.Empty) + ">{1}</td>\r\n" +
						"\t\t\t\t\t\t<td width='14'" + (showBorder ? " style ='border-bottom: 1 SOLID #EFEFEF;'" : string.Empty) + "><img width='14' height='1' src='/SPS/Images/Empty.gif'></td>\t\r\n" +
						"\t\t\t\t\t</tr>";
		}

		/// <summary>
		/// For example, a caption of "Purchase" with a currency value yields "Purchase - " followed
		/// by whatever ConvertValueToString returns for that amount and symbol.
		/// </summary>
		public static string GetCaptionForSummaryTable(string caption, object value, BizObjectDetailsHelper.DetailsDataType type, string currencySymbol = null)
		{
			string strCaption;
			// Without a value only the caption is shown, with no " - " suffix.
			if (value != null)
				strCaption = string.Format("{0} - {1}", caption, BizObjectDetailsHelper.ConvertValueToString(value, type, currencySymbol));
			else
				strCaption = string.Format("{0}", caption);
			return strCaption;
		}

		public static void PublishSummaryTable(ObjectDetailsPrimitiveCollection res, List<ObjectDetailsPrimitive> table, string title, string tableId)
		{
			// The click handler toggles the table by its element ID, so tableId must be a valid
			// script identifier that is unique on the page.
			var primitive = new ObjectDetailsPrimitive("<img src=\"/SPS/Images/tree_plus.png\" onclick=\"this.src = '/SPS/Images/tree_' + ({1}.style.display == 'none' ? 'minus' : 'plus') + '.png'; {1}.style.display = {1}.style.display == 'none' ? 'inline' : 'none';\"> {0}", title, tableId);
			// Tables start hidden and are opened with the plus icon.
			res.Add((string)primitive, CreateSummaryTable(table, tableId, false, false), false, false);
		}

		/// <summary>
		/// Writes the heading as a small inline table with a blank row above a bold title, and adds
		/// it with an empty value string.
		/// </summary>
		public static void AddNewContainer(ObjectDetailsPrimitiveCollection res, string title)
		{
			ObjectDetailsPrimitive container = new ObjectDetailsPrimitive();
			container.Append("<table cellpadding='0' cellspacing='0' style='display:inline'>", false);
			container.Append("<tr><td><BR></td></tr>", false);
			container.Append("<tr><td style=\"color: black\"><B>{0}</B></td></tr>", title);
			container.Append("</table>", false);
			res.Add((string)container, string.Empty, false, true);
		}

		/// <summary>
		/// Rows are appended in list order using each row's Text. An empty list still yields a
		/// table, holding only its opening and closing tags. The table's Id comes from tableId,
		/// which is the name the toggle script in PublishSummaryTable looks up. visible picks the
		/// starting display of inline or none.
		/// </summary>
		public static string CreateSummaryTable(List<ObjectDetailsPrimitive> rows, string tableId, bool visible, bool showBorder)
		{
			var sb = new StringBuilder();
			sb.AppendFormat("<table width='210' style='color: #4c5055 !important; display: {0};{2}{3}' Id ='{1}' cellpadding='0' cellspacing='0'>", visible ? "inline" : "none", tableId, showBorder ? "border: 1 SOLID #EFEFEF;" : "border: 0;", showBorder ? "padding-bottom: 5;padding-left: 5;" : string.Empty);

			foreach (ObjectDetailsPrimitive row in rows)
			{
				sb.Append(row.Text);
			}

			sb.Append("</table>");
			return sb.ToString();
		}

		/// <summary>
		/// The order of calls sets the display order in res.Summary: heading, purchase table,
		/// recurring table, then total.
		/// </summary>
		public static void GenerateCostDetails(ObjectDetailsResult res, OrderCostsInfo costInfo)
		{
			AddNewContainer(res.Summary, GetPageString("Costs"));

			var tableCost = new List<ObjectDetailsPrimitive>();
			// The configuration decides whether amounts show the currency code or the currency
			// symbol.
			var currency = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.UseCurrencyCodeForPrices ? costInfo.CurrencyCode : costInfo.CurrencySymbol;

			AddRowToSummaryTable(tableCost, GetPageString("ContainedInstallation"), costInfo.TotalInstallationCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency);
			// This row adds a spanning cell holding only a line break, which leaves space at the
			// foot of the table.
			AddRowToSummaryTable(tableCost, string.Empty);

			// The purchase table shows installation costs, and its caption carries the total
			// purchase and one-time costs.
			PublishSummaryTable(res.Summary, tableCost, GetCaptionForSummaryTable(GetPageString("Purchase"), costInfo.TotalPurchaseAndOneTimeCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency), "Purchase_costs");
			// The earlier list has already been rendered to a string by PublishSummaryTable, so a
			// new list keeps the purchase row out of the recurring table.
			tableCost = new List<ObjectDetailsPrimitive>();

			AddRowToSummaryTable(tableCost, GetPageString("Monthly"), costInfo.MonthlyRecurringCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency);
			AddRowToSummaryTable(tableCost, GetPageString("Quarterly"), costInfo.QuarterlyRecurringCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency);
			AddRowToSummaryTable(tableCost, GetPageString("SemiAnnual"), costInfo.SemiAnnualRecurringCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency);
			AddRowToSummaryTable(tableCost, GetPageString("Annual"), costInfo.AnnualRecurringCosts, BizObjectDetailsHelper.DetailsDataType.Currency, currency);
			// Another spanning line-break row, as at the foot of the purchase table.
			AddRowToSummaryTable(tableCost, string.Empty);

			// The recurring caption shows the one-year recurring total, not the sum of the rows
			// listed.
			PublishSummaryTable(res.Summary, tableCost, GetCaptionForSummaryTable(GetPageString("Recurring"), costInfo.TotalRecurringCostsInOneYear, BizObjectDetailsHelper.DetailsDataType.Currency, currency), "Recurring_costs");
			// The total is added directly as a caption and value pair, not as a collapsible table.
			res.Summary.Add(GetPageString("Total"), BizObjectDetailsHelper.ConvertValueToString(costInfo.Total, BizObjectDetailsHelper.DetailsDataType.Currency, currency), false, true);
		}

		protected static string GetPageString(string id)
		{
			// Resource strings are looked up by this class's type together with the given id.
			return GRM.GetString(typeof(ObjectDetailsHelper), id);
		}

		public static T GetService<T>()
		{
			// The object from EngineProxy.GetWorker for typeof(T) is cast to T, so a returned
			// object of another type throws InvalidCastException here.
			return (T)EngineProxy.GetWorker(typeof(T));
		}
		#endregion
	}
}
