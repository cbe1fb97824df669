/*
 * Builds catalog item price spreadsheets and reads edited ones back. The template and the export
 * share one header list. The export fills one row per catalog item, with every cell written in
 * invariant culture. The import finds the ItemID column in the sheet's headers and, for each row,
 * runs one update that writes only the price cells it could parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Valnonex.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.Export;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Catalog item prices as a spreadsheet: an empty template, the items of catalogs, and the
	/// import that writes the edited prices back to the items (SVCPortfolioClassServiceItem) of
	/// one catalog. The ID columns are hidden; rows are matched by ItemID.
	/// </summary>
	internal static class CatalogItemImportHelper
	{
		private const string ItemIdColumn = "ItemID";
		private const string CatalogIdColumn = "CatalogID";
		/// <summary>
		/// These names serve as the query's selected columns, the sheet headers, and the update's
		/// column and parameter names, so they must stay the same in all three places.
		/// </summary>
		private static readonly string[] PriceColumns = { "Amount", "InstallationCharge", "UninstallationCharge", "RepairCharge", "ChargeInSet" };
		private static readonly string[] Columns = new[] { ItemIdColumn, CatalogIdColumn, "Catalog", "ServiceNumber", "Service" }.Concat(PriceColumns).ToArray();
		/// <summary>
		/// Indices into Columns: 0 and 1 are ItemID and CatalogID.
		/// </summary>
		private static readonly int[] HiddenColumns = { 0, 1 };

		public static Stream PrepareCatalogItemsTemplate()
		{
			return new ExcelHelper().GenerateExcel(Columns, new List<List<string>>(), HiddenColumns);
		}

		public static Stream ExportCatalogItems(Guid[] catalogObjectIDs)
		{
			var rows = new List<List<string>>();
			if (catalogObjectIDs != null && catalogObjectIDs.Length > 0)
			{
				var request = new FragmentRequestBase(PortalConsts.SVCPortfolioClassServiceItemId, ColumnSelectOption.Custom,
					"ID AS ItemID, T(SPSPortfolioClassBase).ID AS CatalogID, T(SPSPortfolioClassBase).Name AS Catalog, Service.ArticleID AS ServiceNumber, " +
					"ISNULL(Service.SSPName, Service.Name) AS Service, " + string.Join(", ", PriceColumns))
				{
					Where = "[Expression-ObjectID] IN (@Catalogs)"
				};
				request.AsqlParameters.Add("@Catalogs", catalogObjectIDs);
				request.Load();
				foreach (DataRow row in request.DataSet.Tables[0].Rows)
				{
					// Every Columns entry is a selected column or alias, so row[column] finds each
					// one. Invariant culture writes 12.5 with a dot, which is the form the import
					// parses back.
					rows.Add(Columns.Select(column => Convert.ToString(row[column], CultureInfo.InvariantCulture)).ToList());
				}
			}
			return new ExcelHelper().GenerateExcel(Columns, rows, HiddenColumns);
		}

		/// <summary>
		/// Writes the prices of every row with an ItemID; an empty price cell leaves that price as
		/// it is. The result names the catalog of the imported items.
		/// </summary>
		public static CatalogItemImportResult UpdateCatalogItems(Stream xlStream)
		{
			var sheet = new ExcelHelper().ToLists(xlStream);
			if (sheet == null || !sheet.Item1.Contains(ItemIdColumn))
			{
				throw new ArgumentException("The file is no catalog items sheet.", nameof(xlStream));
			}
			IList<string> names = sheet.Item1;
			int itemIndex = names.IndexOf(ItemIdColumn);
			// This is -1 when the sheet has no CatalogID header; CatalogID in the result then
			// stays Guid.Empty.
			int catalogIndex = names.IndexOf(CatalogIdColumn);
			var result = new CatalogItemImportResult();

			foreach (List<string> row in sheet.Item2)
			{
				// Rows without a parsable ItemID, such as blank rows, are skipped.
				Guid itemId = ConvertHelper.ParseGuid(row[itemIndex], Guid.Empty);
				if (itemId == Guid.Empty)
				{
					continue;
				}
				// CatalogID comes from the first row that has an item; the catalog cells of later
				// rows are not read.
				if (result.CatalogID == Guid.Empty && catalogIndex >= 0)
				{
					result.CatalogID = ConvertHelper.ParseGuid(row[catalogIndex], Guid.Empty);
				}

				var prices = new Dictionary<string, decimal>();
				foreach (string column in PriceColumns)
				{
					int index = names.IndexOf(column);
					decimal price;
					// An empty or non-numeric cell is left out, so that price is not written.
					// NumberStyles.Number accepts thousands separators, so 1,234.50 reads as
					// 1234.50.
					if (index >= 0 && decimal.TryParse(row[index], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
					{
						prices.Add(column, price);
					}
				}
				if (prices.Count == 0)
				{
					continue;
				}
				// If only Amount and RepairCharge parse, the update sets "Amount, RepairCharge"
				// from "@Amount AS Amount, @RepairCharge AS RepairCharge" for the row's ItemID.
				var command = new UpdateQueryCommand(PortalConsts.SVCPortfolioClassServiceItemId, string.Join(", ", prices.Keys),
					string.Join(", ", prices.Keys.Select(column => $"@{column} AS {column}")), "ID = @ItemID");
				command.AsqlParameters.Add("@ItemID", itemId);
				foreach (var price in prices)
				{
					command.AsqlParameters.Add("@" + price.Key, price.Value);
				}
				command.Execute();
			}
			return result;
		}
	}
}
