/*
 * Static AJAX methods that a browser page calls to look up a service amount, a catalog's currency
 * and a formatted exchange rate, and to store catalog data in a session container. Each method
 * turns invalid input or a failure into a fixed result instead of throwing. Lookups and session
 * storage return "0" or Guid.Empty, and the rate returns an "Error" text. The lookups read single
 * rows through FragmentRequestBase, and the rate comes from the catalog service's REST client.
 */
using Ajax;

using System;
using System.Data;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Client;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
namespace talnerex.Portal.WebUI.DlgControls.Common
{
    /// <summary>
    /// Result of GetStringCurrencyRate. IsAvailable is true only for a positive rate, and only then
    /// does Text hold the formatted rate line.
    /// </summary>
    [Serializable]
    public class CurrencyRateResponse
    {
        public string Text { get; set; }
        public bool IsAvailable { get; set; }
    }

    /// <summary>
    /// Methods for AJAX
    /// </summary>
    public sealed class PortalAjaxService
    {
        /// <summary>
        /// Prevents a default instance of the WebUI.DlgControls.Common.PortalAjaxService class from being created.
        /// </summary>
        private PortalAjaxService()
        {
        }

        /// <summary>
        /// retrieve the service catalog amount by id
        /// </summary>
        /// <param name="fragmentId"></param>
        /// <returns></returns>
        [AjaxMethod]
        public static string GetServiceAmount(string fragmentId)
        {
            Guid fragmentGuid;
            // An id that is not a GUID returns "0" without a query. Formatting the parsed value
            // with "D" means only the canonical GUID form goes into the filter.
            if (!Guid.TryParse(fragmentId, out fragmentGuid))
            {
                return "0";
            }

            FragmentRequestBase tsServiceAmount = new FragmentRequestBase("SPSArticleClassBase", ColumnSelectOption.Specified, 
                "Amount") { Where = "ID = '" + fragmentGuid.ToString("D") + "'" };
            tsServiceAmount.Load();

            if (tsServiceAmount.DataSet.Tables[0].Rows.Count == 0)
            {
                return "0";
            }

            DataRow row = tsServiceAmount.DataSet.Tables[0].Rows[0];
            // A DBNull amount also yields "0", so callers cannot tell an empty amount from an
            // unknown id.
            return (row["Amount"] is DBNull) ? "0" : row["Amount"].ToString();
        }

        [AjaxMethod]
        public static CurrencyRateResponse GetStringCurrencyRate(string sourceCurrencyCodeId, string targetCurrencyCodeID)
        {
            try
            {
                if (String.IsNullOrEmpty(sourceCurrencyCodeId) || String.IsNullOrEmpty(targetCurrencyCodeID))
                {
                    return new CurrencyRateResponse { Text = string.Empty, IsAvailable = false };
                }

                // Both currencies are read in one query. The computed IsTarget column is 1 only
                // for the row whose ID matches the target, which tells the two rows apart.
                // Guid.Parse throws on a malformed target id, and the catch below turns that into
                // the Error response.
                DataTable rates = FragmentRequestBase.SimpleLoad(
                    PortalConsts.SPSCurrencyClassBase, 
                    "CurrencyCode as CurrencyCode, case when ID = '" + Guid.Parse(targetCurrencyCodeID).ToString("D") + "' then 1 else 0 end as IsTarget", 
                    AsqlHelper.BuildInCondition("ID", new[] { sourceCurrencyCodeId, targetCurrencyCodeID }));

                if (rates.Rows.Count == 0)
                    throw new Exception("No currency with ID '" + sourceCurrencyCodeId + "' or '" + targetCurrencyCodeID + "'");

                string sourceCurrencyCode = null;
                string targetCurrencyCode = null;
                foreach (DataRow rowData in rates.Rows)
                {
                    if (rowData.Field<Int32>("IsTarget") == 1)
                    {
                        targetCurrencyCode = rowData.Field<string>("CurrencyCode");
                    }
                    else
                    {
                        sourceCurrencyCode = rowData.Field<string>("CurrencyCode");
                    }
                }

                // A single row, as when both ids name the same currency, leaves the source code
                // unset. It then takes the target's code, and the rate is requested for that
                // currency against itself.
                if (rates.Rows.Count == 1)
                {
                    sourceCurrencyCode = targetCurrencyCode;
                }

                // The service gets the target code first and the source code second. With source
                // EUR, target USD and rate 1.23456, Text becomes "1 EUR = 1.2346 USD" followed by
                // the rate date as a local short date, since the format keeps at most four
                // decimals.
                ExchangeRateInfo rate = GenericServiceFactory.ExecuteRest<ICatalogService, ExchangeRateInfo>(svc => svc.GetCurrencyRate(targetCurrencyCode, sourceCurrencyCode));
                return new CurrencyRateResponse
                    {
                        Text = rate.Rate > 0 ? string.Format("{0} {1} = {2:0.####} {3} ({4})", 1, sourceCurrencyCode, rate.Rate, targetCurrencyCode, rate.Date.ToLocalTime().ToShortDateString()) : string.Empty,
                        IsAvailable = rate.Rate > 0
                    };
            }
            catch (Exception)
            {
                // Any failure is returned to the browser as a short text rather than thrown, so the
                // page shows that the rate could not be retrieved.
                return new CurrencyRateResponse
                    {
                        Text = "Error",
                        IsAvailable = false
                    };
            }
        }

        /// <summary>
        /// retrieve the currency id for selected service catalog
        /// </summary>
        /// <param name="catalogId"></param>
        /// <returns></returns>
        [AjaxMethod]
        public static string GetCurrencyForCatalog(string catalogId)
        {
            // Guid.Empty is returned for an invalid or unknown catalog id. It is also passed to
            // ParseGuid as the fallback for the Currency value.
            Guid currencyId = Guid.Empty;

            Guid catalogGuid;
            if (!Guid.TryParse(catalogId, out catalogGuid))
            {
                return currencyId.ToString("D");
            }

            DataTable dt = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSPortfolioClassbase"), 
                "Currency", 
                "ID='" + catalogGuid.ToString("D") + "'"
            );

            if (dt.Rows.Count > 0)
            {
                currencyId = ConvertHelper.ParseGuid(dt.Rows[0]["Currency"], Guid.Empty);
            }

            return currencyId.ToString("D");
        }

        /// <summary>
        /// Set catalog name and currency to session data
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <param name="currency"></param>
        /// <returns></returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string SetDataBySessionId(string sessionId, string key, string name, string currency)
        {
            // Returns "1" once the data is stored and "0" on any exception, including a sessionId
            // that the Guid constructor rejects. The attribute requests read-write session access
            // for this call.
            try
            {
                Guid id = new Guid(sessionId);
                System.Collections.Hashtable data = new System.Collections.Hashtable
                {
                    { "CatalogName", name }, 
                    { "CatalogCurrency", currency }
                };
                SessionDataContainerHelper.SetSessionData(id, key, data);
            }
            catch (Exception)
            {
                return "0";
            }
            
            return "1";
        }
    }
}
