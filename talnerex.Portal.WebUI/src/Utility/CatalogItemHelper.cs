/*
 * Builds a CatalogItem holding default prices for a service catalog entry, with every amount
 * converted into the catalog's currency. The Guid overload loads the entry row and its article
 * row, then passes the article row, parent group ID and catalog currency to the DataRow overload.
 * That overload prices either the article itself (entry without parent) or its article-group link
 * (entry with parent). Each amount goes through CalculateCharge and GetRate, and GetRate calls the
 * catalog service only when the currencies differ.
 */
namespace talnerex.Portal.WebUI.Utility
{
	using System;
	using System.Data;
	using Valnonex.BizLogic.Common;
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
	using Valnonex.Services.Client;
	using talnerex.SPS.Contracts.Portal.DataContracts;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.Utility;

	public static class CatalogItemHelper
	{
		/// <summary>
		/// Both loads are read at Rows[0] with no count check, so the entry and its article must
		/// exist; Parent and Service are parsed with Guid.Empty as the default.
		/// </summary>
		public static CatalogItem GetDefaultData(Guid catalogItemClassId)
		{
			DataTable catalogItemFragment = FragmentRequestBase.SimpleLoad(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem"),
				"[Expression-ObjectId] AS ObjectID, T(SPSPortfolioClassbase).Currency.CurrencyCode as CurrencyCode, Parent, Service",
				string.Format("ID='{0}'", catalogItemClassId));

			string catalogCurrencyCode = ConvertHelper.ParseString(catalogItemFragment.Rows[0]["CurrencyCode"], string.Empty);
			var parentGroupID = ConvertHelper.ParseGuid(catalogItemFragment.Rows[0]["Parent"], Guid.Empty);
			var articleID = ConvertHelper.ParseGuid(catalogItemFragment.Rows[0]["Service"], Guid.Empty);

			DataTable articleFragment = FragmentRequestBase.SimpleLoad(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
				"ID, PaymentMethod, PaymentCycle, Amount, AdditionalInstallationCharge, AdditionalRepairCharge, AdditionalUninstallationCharge, "
					+ "Amount__CC, AdditionalInstallationCharge__CC, AdditionalRepairCharge__CC, AdditionalUninstallationCharge__CC",
				string.Format("ID='{0}'", articleID));

			return GetDefaultData(articleFragment.Rows[0], parentGroupID, catalogCurrencyCode);
		}

		public static CatalogItem GetDefaultData(DataRow articleFragment, Guid catalogItemParenId, string catalogCurrencyCode)
		{
			ServicePriceType paymentInSet = ServicePriceType.None;
			PaymentCycle paymentCycle = PaymentCycle.Once;
			PaymentMethod paymentMethod = PaymentMethod.Amount;
			decimal amount = 0;
			decimal installationCharge = 0;
			decimal repairCharge = 0;
			decimal uninstallationCharge = 0;
			decimal changeInSet = 0;

			// An entry without a parent group is priced from the article alone; here the payment
			// method falls back to Free, while the local default Amount stays only on the grouped
			// branch.
			if (catalogItemParenId == Guid.Empty)
			{
				paymentMethod = ParseEnum(articleFragment["PaymentMethod"], PaymentMethod.Free);
				paymentCycle = ParseEnum(articleFragment["PaymentCycle"], PaymentCycle.Once);

				amount = CalculateCharge(catalogCurrencyCode, "Amount", articleFragment);
				installationCharge = CalculateCharge(catalogCurrencyCode, "AdditionalInstallationCharge", articleFragment);
				repairCharge = CalculateCharge(catalogCurrencyCode, "AdditionalRepairCharge", articleFragment);
				uninstallationCharge = CalculateCharge(catalogCurrencyCode, "AdditionalUninstallationCharge", articleFragment);
			}
			else
			{
				var articleID = ConvertHelper.ParseGuid(articleFragment["ID"], Guid.Empty);
				// A grouped entry keeps amount and the three charges at zero and reads only the
				// first article-group link row for this article; with no such row, PaymentInSet
				// stays None and ChargeInSet stays 0.
				DataTable articleGroupFragments = FragmentRequestBase.SimpleLoad(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"),
					"PriceType, AdditionalCharge, AdditionalCharge__CC",
					string.Format("Article = '{0}'", articleID));

				paymentInSet = ServicePriceType.None;
				changeInSet = 0;

				if (articleGroupFragments.Rows.Count > 0)
				{
					DataRow articleGroupRow = articleGroupFragments.Rows[0];
					paymentInSet = ParseEnum(articleGroupRow["PriceType"], ServicePriceType.None);
					changeInSet = CalculateCharge(catalogCurrencyCode, "AdditionalCharge", articleGroupRow);
				}
			}

			return new CatalogItem
			{
				PaymentMethod = paymentMethod,
				PaymentCycle = paymentCycle,
				Amount = amount,
				AmountCc = catalogCurrencyCode,
				InstallationCharge = installationCharge,
				InstallationChargeCc = catalogCurrencyCode,
				RepairCharge = repairCharge,
				RepairChargeCc = catalogCurrencyCode,
				UninstallationCharge = uninstallationCharge,
				UninstallationChargeCc = catalogCurrencyCode,
				PaymentInSet = paymentInSet,
				ChargeInSet = changeInSet,
				ChargeInSetCc = catalogCurrencyCode
			};
		}

		/// <summary>
		/// Example: Amount 100 with Amount__CC "USD" in an "EUR" catalog becomes 100 times the rate
		/// returned for ("EUR", "USD"); when the __CC value falls back to the catalog code, the
		/// rate is 1 and 100 is kept.
		/// </summary>
		private static decimal CalculateCharge(string catalogCurrencyCode, string fieldName, DataRow articleFragment)
		{
			var value = ConvertHelper.ParseDecimal(articleFragment[fieldName], decimal.Zero);
			string articleCurrencyCode = ConvertHelper.ParseString(
				articleFragment[fieldName + "__CC"], catalogCurrencyCode);
			decimal rate = GetRate(articleCurrencyCode, catalogCurrencyCode);

			value = value * rate;

			return value;
		}

		private static decimal GetRate(string sourceCurrencyCode, string targetCurrencyCode)
		{
			if (sourceCurrencyCode == targetCurrencyCode)
			{
				return decimal.One;
			}

			// The service call takes the target currency first and the source second.
			ExchangeRateInfo exchangeRate = GenericServiceFactory.ExecuteRest<ICatalogService, ExchangeRateInfo>(
				svc => svc.GetCurrencyRate(targetCurrencyCode, sourceCurrencyCode));
			return exchangeRate.Rate;
		}

		/// <summary>
		/// Parses an int, using the default's int value as fallback, then unboxes it to T; T must
		/// be an enum backed by int, or the cast throws InvalidCastException.
		/// </summary>
		private static T ParseEnum<T>(object value, T defaultValue)
		{
			var enumValue = ConvertHelper.ParseInt(value, Convert.ToInt32(defaultValue));
			return (T)(object)enumValue;
		}
	}
}
