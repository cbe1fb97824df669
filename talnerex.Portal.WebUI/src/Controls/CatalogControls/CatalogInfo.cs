/*
 * Carries one catalog's identifier, name, currency codes and an exchange rate with its date; it is
 * marked [Serializable] for binary serialization.
 */
using System;
using System.Web;
namespace talnerex.Portal.WebUI.Controls.CatalogControls
{
	[Serializable]
	public class CatalogInfo
	{
		public Guid CatalogObjectID { get; set; }
		public string CatalogName { get; set; }
		public string CurrencyCode { get; set; }
		public string DefaultCode { get; set; }
		public decimal ExchangeRate { get; set; }
		public DateTime ExchangeDate { get; set; }
	}
}
