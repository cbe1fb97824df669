/*
 * Final page of a wizard that adds service items to a catalog object held in an editing session.
 * OnInit hands the wizard's shared data (context objects, selected services, custom-price flag,
 * session ID) to the CatalogItems grid, and CollectPageData reads the edited rows and the session
 * ID back. OnComplete fetches the session's catalog object and writes one
 * SVCPortfolioClassServiceItem fragment per row through CreateCatalogItems. It then releases the
 * session and clears the catalog cache. OnPreRender builds a currency warning from the grid's
 * first exchange-rate entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Controls;
using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.Portal.WebUI.Utility;
using ServiceHelper = talnerex.Portal.WebUI.Utility.ServiceHelper;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.Utility;

namespace talnerex.Portal.WebUI.Wizards.AddCatalogItems
{
	public class FinishPage : WizardDataPageControl<CatalogInfoDetail>
	{
		protected CatalogItems CatalogItemsGrid;
		protected System.Web.UI.WebControls.Label WarningCurrencyId;
		public List<CatalogItem> CatalogCollection { get; set; }
		public Guid SessionIdGuid { get; set; }

		protected override void OnInit(EventArgs e)
		{
			// The grid gets these values before base.OnInit runs; all of them come from wizard
			// data that FirstPage.CollectPageData fills.
			CatalogItemsGrid.CatalogObjects = UserData.CustomData.ContextObjects;
            CatalogItemsGrid.DataObject = DataObject;
            CatalogItemsGrid.ServiceObjects = UserData.CustomData.SelectedObjects;
			CatalogItemsGrid.DefineCustomPrice = UserData.CustomData.DefineCustomPrice;
			CatalogItemsGrid.SessionIdGuid = UserData.CustomData.SessionIdGuid;

			base.OnInit(e);
		}

		/// <summary>
		/// Maps fragment column names to FragmentGridColumnInfo and is read from the session data
		/// for this session. CreateCatalogItems uses it to copy article IDs and portal names into
		/// extra columns, and skips that step when it is null.
		/// </summary>
		private Hashtable GridInfoCollection { get; set; }

		protected override void OnComplete()
		{
			// When no catalog object is held for SessionIdGuid, this throws before any item is
			// written.
			var newSpsCatalog = ObjectWriter.Instance.GetSessionObject(SessionIdGuid, 10000);

			if (newSpsCatalog == null)
				throw new ArgumentNullException("spsObject");

			// This must be set before CreateCatalogItems, which reads it once for each item.
			GridInfoCollection = SessionDataContainerHelper.GetSessionData<Hashtable>(SessionIdGuid, "FragmentGridColumnInfos");
			try
			{
				CreateCatalogItems(newSpsCatalog, CatalogCollection);
			}
			finally
			{
				// The session is released only after every fragment has been added, so the object
				// stays held while items are written; a failing item releases it too, so the dialog
				// that holds the object is not left waiting for it.
				ObjectWriter.Instance.ReleaseSession(SessionIdGuid);
			}
			// Reached only if every item was added, because an exception from the try block skips
			// the return value and the cache clearing.
			RegisterReturnValueScript("DontReloadSpsObject");

			ServiceHelper.ClearCatalogCache();
		}

		public override void CollectPageData()
		{
			// OnComplete relies on both values set here: the session whose object receives the
			// items, and the rows to write.
			SessionIdGuid = UserData.CustomData.SessionIdGuid;
			CatalogCollection = CatalogItemsGrid.CollectPageData();
		}

		public void CreateCatalogItems(SPSObject spsCatalog, List<CatalogItem> catalogItems)
		{
			// Maps a level-1 GroupId to that item's ArticleId, which level-2 rows read back for
			// the parent article column.
			var lstArticleIdCatalogItems = new Dictionary<Guid, string>();
			var lstCatalogItemModifieds = catalogItems != null ?
				catalogItems.ToList() : new List<CatalogItem>();
			// Each level-1 item with a non-empty GroupId gets a fresh fragment ID in advance, so
			// level-2 rows with the same GroupId can set their Parent to it. Example: a level-1
			// item with GroupId G gets new ID N, and its level-2 items with GroupId G get Parent =
			// N. Two level-1 items with the same GroupId make ToDictionary throw before any
			// fragment is created.
			var lstCatalogItemNewIds = lstCatalogItemModifieds
				.Where(ci => ci.Level == 1 && !ci.GroupId.Equals(Guid.Empty)).ToDictionary(ci => ci.GroupId, ci => Guid.NewGuid());

			// OrderBy is stable and puts level-1 rows first, so a parent's article ID is already
			// stored before any level-2 row reads it.
			foreach (var catalogItem in lstCatalogItemModifieds.OrderBy(ci => ci.Level))
			{
				// A failure on one item ends the completion with its error, so no item is dropped
				// unnoticed; the items before it are already added.
				try
				{
					// Level-1 rows with a pre-assigned ID use that ID. All other rows, including
					// level-1 rows with an empty GroupId, get an ID from CreateFragment.
					DataRow tempCatalog = (catalogItem.Level == 1 && lstCatalogItemNewIds.ContainsKey(catalogItem.GroupId))
											  ? spsCatalog.CreateFragment("SVCPortfolioClassServiceItem", lstCatalogItemNewIds[catalogItem.GroupId])
											  : spsCatalog.CreateFragment("SVCPortfolioClassServiceItem");

					tempCatalog["Service"] = catalogItem.ServiceId;
					tempCatalog["Visible"] = catalogItem.Visible;
					tempCatalog["CustomPrice"] = catalogItem.CustomPrice;
					// A missing service group is stored as Guid.Empty rather than left unset.
					tempCatalog["ServiceGroup"] = catalogItem.ServiceGroup != null ? catalogItem.ServiceGroup.Value : Guid.Empty;

					if (catalogItem.Level == 1) lstArticleIdCatalogItems[catalogItem.GroupId] = catalogItem.ArticleId;

					// A level-2 row whose GroupId matches no level-1 row gets no Parent.
					if (catalogItem.Level == 2 && lstCatalogItemNewIds.ContainsKey(catalogItem.GroupId))
						tempCatalog["Parent"] = lstCatalogItemNewIds[catalogItem.GroupId];

					// Each price is copied as a pair of currency code and amount, and only when
					// its code is non-empty.
					if (catalogItem.CustomPrice)
					{
						if (!string.IsNullOrEmpty(catalogItem.AmountCc))
						{
							tempCatalog["Amount__CC"] = catalogItem.AmountCc;
							tempCatalog["Amount"] = catalogItem.Amount;
						}
						if (!string.IsNullOrEmpty(catalogItem.InstallationChargeCc))
						{
							tempCatalog["InstallationCharge__CC"] = catalogItem.InstallationChargeCc;
							tempCatalog["InstallationCharge"] = catalogItem.InstallationCharge;
						}
						if (!string.IsNullOrEmpty(catalogItem.RepairChargeCc))
						{
							tempCatalog["RepairCharge__CC"] = catalogItem.RepairChargeCc;
							tempCatalog["RepairCharge"] = catalogItem.RepairCharge;
						}
						if (!string.IsNullOrEmpty(catalogItem.UninstallationChargeCc))
						{
							tempCatalog["UninstallationCharge__CC"] = catalogItem.UninstallationChargeCc;
							tempCatalog["UninstallationCharge"] = catalogItem.UninstallationCharge;
						}
						if (!string.IsNullOrEmpty(catalogItem.ChargeInSetCc))
						{
							tempCatalog["ChargeInSet__CC"] = catalogItem.ChargeInSetCc;
							tempCatalog["ChargeInSet"] = catalogItem.ChargeInSet;
						}
						// For level 2 and deeper, clearing the top-level columns also erases the
						// Amount, installation, repair and uninstallation charges just copied
						// above. Only ChargeInSet and PaymentInSet remain, and a PaymentInSet of
						// zero or less is stored as null.
						if (catalogItem.Level > 1)
						{
							ClearCatalogItemTopLevel(tempCatalog);
							if (catalogItem.PaymentInSet > 0)
								tempCatalog["PaymentInSet"] = (int)catalogItem.PaymentInSet;
							else
								tempCatalog["PaymentInSet"] = DBNull.Value;
						}
						// Level 1 is the reverse: the ChargeInSet written above is cleared, and
						// the four charges stay together with payment cycle and payment method. A
						// row below level 1 passes neither branch and keeps every price copied
						// above.
						if (catalogItem.Level == 1)
						{
							ClearCatalogItemBottomLevel(tempCatalog);
							tempCatalog["PaymentCycle"] = (int)catalogItem.PaymentCycle;
							tempCatalog["PaymentMethod"] = (int)catalogItem.PaymentMethod;
						}
					}
					else
					{
						// Without a custom price, every price and payment column is set to null.
						ClearCatalogItemTopLevel(tempCatalog);
						ClearCatalogItemBottomLevel(tempCatalog);
					}

					if (GridInfoCollection != null)
					{
						// Each entry's key is the fragment column to write. Only the three data
						// expressions below are recognised, and other columns are left untouched.
						foreach (DictionaryEntry gridInfo in GridInfoCollection)
						{
							var columnInfo = gridInfo.Value as FragmentGridColumnInfo;

							if (columnInfo?.DataExpression != null)
							{
								if (columnInfo.DataExpression.Equals("Service.ArticleID"))
								{
									if (!string.IsNullOrEmpty(catalogItem.ArticleId)) tempCatalog[gridInfo.Key.ToString()] = catalogItem.ArticleId;
								}

								if (columnInfo.DataExpression.Equals("Service.SSPName"))
								{
									if (!string.IsNullOrEmpty(catalogItem.PortalName)) tempCatalog[gridInfo.Key.ToString()] = catalogItem.PortalName;
								}

								if (columnInfo.DataExpression.Equals("Parent.Service.ArticleID"))
								{
									// The key check limits this to level-2 rows that have a known
									// parent. The lookup then cannot miss, because that level-1
									// parent was processed first.
									if(catalogItem.Level == 2 && lstCatalogItemNewIds.ContainsKey(catalogItem.GroupId))
										tempCatalog[gridInfo.Key.ToString()] = lstArticleIdCatalogItems[catalogItem.GroupId];
								}
							}
						}
					}

					// The fragment is added only after all its columns are set.
					spsCatalog.AddFragment("SVCPortfolioClassServiceItem", tempCatalog);
				}
				catch
				{
					throw;
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Only the first CatalogInfo entry is used. The suffix shows one unit of the default
			// code against the exchange rate, both with three decimals; for example, a rate of
			// 1.23456 prints as 1.235 and the integer 1 prints as 1.000.
			string warningCurrency = GetPageString("WarningCurrency");
			if (CatalogItemsGrid.CatalogInfo != null && CatalogItemsGrid.CatalogInfo.Count > 0)
			{
				CatalogInfo defaultCurrency = CatalogItemsGrid.CatalogInfo[0];
				warningCurrency += string.Format(" {0:0.000} {1} = {2:0.000} {3} ({4})", 1, defaultCurrency.DefaultCode, defaultCurrency.ExchangeRate,
					defaultCurrency.CurrencyCode, defaultCurrency.ExchangeDate);
			}
			WarningCurrencyId.Text = warningCurrency;
			// The text is always built, but it is shown only when the grid reports a non-default
			// currency.
			WarningCurrencyId.Visible = CatalogItemsGrid.NotDefaultCurrencyExists;
			base.OnPreRender(e);
		}

		/// <summary>
		/// Nulls the columns that only rows of level 2 and deeper keep.
		/// </summary>
		static void ClearCatalogItemBottomLevel(DataRow catalogItem)
		{
			catalogItem["ChargeInSet__CC"] = DBNull.Value;
			catalogItem["ChargeInSet"] = DBNull.Value;
			catalogItem["PaymentInSet"] = DBNull.Value;
		}

		/// <summary>
		/// Nulls the charge, payment cycle and payment method columns that only level-1 rows keep.
		/// </summary>
		static void ClearCatalogItemTopLevel(DataRow catalogItem)
		{
			catalogItem["Amount__CC"] = DBNull.Value;
			catalogItem["Amount"] = DBNull.Value;
			catalogItem["InstallationCharge__CC"] = DBNull.Value;
			catalogItem["InstallationCharge"] = DBNull.Value;
			catalogItem["RepairCharge__CC"] = DBNull.Value;
			catalogItem["RepairCharge"] = DBNull.Value;
			catalogItem["UninstallationCharge__CC"] = DBNull.Value;
			catalogItem["UninstallationCharge"] = DBNull.Value;
			catalogItem["PaymentCycle"] = DBNull.Value;
			catalogItem["PaymentMethod"] = DBNull.Value;
		}
    }
}
