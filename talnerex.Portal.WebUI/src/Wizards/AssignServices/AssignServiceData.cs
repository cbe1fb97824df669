/*
 * Wraps a portal service record for the assign-services wizard. It copies the record's identity,
 * payment and price fields, and adds a selection flag plus display strings for the price and for
 * the installation, uninstallation and repair charges.
 */
using System;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	[Serializable]
	public class AssignServiceData : talnerex.SPS.Contracts.Portal.DataContracts.ServiceData
	{
		public bool Selected { get; set; }
		public string PriceString { get; set; }
		public string InstallationChargeString { get; set; }
		public string UninstallationChargeString { get; set; }
		public string RepairChargeString { get; set; }

		/// <summary>
		/// All four display strings use PriceCC, so every charge is shown in the same currency as
		/// the main price.
		/// </summary>
		public AssignServiceData(talnerex.SPS.Contracts.Portal.DataContracts.ServiceData serviceData)
		{
			this.Id = serviceData.Id;
			this.Name = serviceData.Name;
			this.ServiceNumber = serviceData.ServiceNumber;
			this.PaymentMethodDisplayString = serviceData.PaymentMethodDisplayString;
			this.PaymentCycleDisplayString = serviceData.PaymentCycleDisplayString;
			this.Price = serviceData.Price;
			this.PriceCC = serviceData.PriceCC;
			this.PriceString = GetPriceString(serviceData.Price, serviceData.PriceCC);
			this.InstallationChargeString = GetPriceString(serviceData.AdditionalInstallationCharge, serviceData.PriceCC);
			this.UninstallationChargeString = GetPriceString(serviceData.AdditionalUninstallationCharge, serviceData.PriceCC);
			this.RepairChargeString = GetPriceString(serviceData.AdditionalRepairCharge, serviceData.PriceCC);
		}
		/// <summary>
		/// Looks up the active currency for the code and passes its ID to FormatPrice; when no
		/// active currency matches, Guid.Empty is passed instead.
		/// </summary>
		private string GetPriceString(decimal price, string currencyCode)
		{
			var currency = talnerex.Portal.Common.Utility.CurrencyHelper.GetActiveCurrencyByCode(currencyCode, false);
			var currencyId = currency == null ? Guid.Empty : currency.ID;
			return talnerex.Portal.Client.Common.DataHelper.FormatPrice(price, currencyId);
		}
	}
}
