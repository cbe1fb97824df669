/*
 * Portfolio dialog controls share a base that registers or reuses one PortfolioValidator and, once
 * pre-render completes, passes a not-saved warning and a saved flag to a client script. On save,
 * the validator checks the dates, the State-dependent date limits, the name and the currency. It
 * also fills in a missing ranking and rejects duplicate top-level service items, then hands
 * deletions to ServiceHelper. After commit it clears the catalog cache. The General control
 * presets or locks the currency depending on the form action.
 */
using System;
using System.Data;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.DlgControls.SPSPortfolioType
{
	public class SPSPortfolioTypeBaseDialog : PropertyDialogUserControlEx
	{
        /// <summary>
        /// Set in OnLoad, either to a newly registered validator or to whatever GetCustomData
        /// returns as a PortfolioValidator.
        /// </summary>
        protected PortfolioValidator CustomData;

		private void OnPagePreRenderComplete(object sender, EventArgs args)
		{
			if (Page == null)
				return;

			DlgState state = (Page as PropDlgBase).State;

			// A successful save and a cancel both count as saved, so the script gets
			// portfolioIsSaved "true" for either; ToLower turns "True" into that lowercase form.
			bool isObjectSaved = state == DlgState.DataSaved || state == DlgState.Canceled;

			RegisterScriptFile("/SPS/DlgControls/Portal/SPSPortfolioType/SPSPortfolioTypeBaseDialog.js", false,
				new[] { "objectNotSavedWarningMessage", "portfolioIsSaved" },
				new[] { GRM.GetString(typeof(SPSPortfolioTypeBaseDialog), "Message.ObjectNotSavedWarning"), isObjectSaved.ToString().ToLower() });
		}

		protected override void OnLoad(EventArgs e)
		{
			if (IsRegisterCustomData())
			{
				CustomData = new PortfolioValidator();
				RegisterCustomData(CustomData);
			}
			else
			{
				CustomData = GetCustomData() as PortfolioValidator;
			}

			Page.PreRenderComplete += OnPagePreRenderComplete;

			base.OnLoad(e);
		}
	}

    public class Audience	: SPSPortfolioTypeBaseDialog
	{
	}

    public class General : SPSPortfolioTypeBaseDialog
    {
        protected SpsTextBoxLink SPSPortfolioClassbaseCurrency;
        protected SpsTextBox SPSPortfolioClassbaseName;

        protected override void OnLoad(EventArgs e)
        {
            SPSPortfolioClassbaseName.Attributes.Add("onblur", "changeInputValue(this)");

            SPSPortfolioClassbaseCurrency.ReferenceChangedEvent = "changeReferencedLink"; 

            // Only on a DataObjectDlg page: a new form presets the configured default currency and
            // limits choices to IsActive = 1, while a change form makes the currency read-only.
            if (Page is DataObjectDlg)
            {
                DataObjectDlg dlgPage = Page as DataObjectDlg;
                if (dlgPage.Action == FormAction.NewForm)
                {
                    Guid defaultCurrencyObjectId = GetConfigurationDefaultCurrency();
                    if (defaultCurrencyObjectId != Guid.Empty)
                    {
                        SPSPortfolioClassbaseCurrency.ReferencedFragmentID = defaultCurrencyObjectId;
                    }

                    SPSPortfolioClassbaseCurrency.WhereClause = "IsActive = 1";
                }
                else if (dlgPage.Action == FormAction.ChangeForm)
                {
                    SPSPortfolioClassbaseCurrency.ReadOnly = true;
                }
            }

            base.OnLoad(e);
        }

        private static Guid GetConfigurationDefaultCurrency()
        {
            Guid defaultCurrency = Guid.Empty;
            try
            {
                var currencyRequest = new talnerex.SPS.DataLayer.FragmentRequestBase("SPSGlobalConfigurationClassbase",
                    talnerex.SPS.DataLayer.ColumnSelectOption.EmptyList, "DefaultCurrency as Currency");
                currencyRequest.Load();
                // Anything other than exactly one configuration row leaves Guid.Empty. A failing
                // load or cast is also caught and returns Guid.Empty, which OnLoad treats as
                // having no default.
                if (currencyRequest.DataSet.Tables[0].Rows.Count == 1)
                {
                    defaultCurrency = (Guid)currencyRequest.DataSet.Tables[0].Rows[0]["Currency"];
                }
            }
            catch (Exception)
            {
                defaultCurrency = Guid.Empty;
            }

            return defaultCurrency;
        }

        protected override void OnPreRender(EventArgs e)
        {
            RegisterScriptFile("/SPS/DlgControls/Portal/SPSPortfolioType/General.js", false);

            base.OnPreRender(e);
        }
    }

    public class Notes : SPSPortfolioTypeBaseDialog
    {
    }

	[Serializable]
	public class PortfolioValidator : ICustomData
	{
		private readonly ResHelper _resHelper = GRM.GetHelper(typeof(PortfolioValidator));

		#region ICustomData Members

		public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
		{
			switch (eventInfo.FireEvent)
			{
				case ControlEvent.DataSaved:
				case ControlEvent.DataSavedAndClose:
					ValidateCatalog(eventInfo.SpsObject);
					break;
			}
		}

		private delegate void ClearCatalogCacheDelegate();

		public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
		{
		}

		public void OnRollback(ControlEventInfo eventInfo)
		{
		}

		public void OnCommit(ControlEventInfo eventInfo)
		{
			// EndInvoke blocks until ClearCatalogCache finishes, so OnCommit returns only after
			// the cache clear completes, and an exception from it surfaces through EndInvoke.
			var clearCacheAsync = new ClearCatalogCacheDelegate(Portal.WebUI.Utility.ServiceHelper.ClearCatalogCache);
			IAsyncResult iar = clearCacheAsync.BeginInvoke(ar => { }, null);
			clearCacheAsync.EndInvoke(iar);
		}

		#endregion

		/// <summary>
		/// Checks run in order, and the first failure throws a localized message, which skips the
		/// later checks, the ranking assignment and the deletion hand-off. If both dates are set
		/// and ActiveFrom is one day after ActiveUntil, the first check throws whatever the State
		/// is.
		/// </summary>
		private void ValidateCatalog(SPSObject catalogObject)
		{
			System.Data.DataRow catalogClassBase = catalogObject["SPSPortfolioClassBase"];

			var activeFrom = catalogClassBase.Field<DateTime?>("ActiveFrom");
			var activeUntil = catalogClassBase.Field<DateTime?>("ActiveUntil");

			if (activeFrom.HasValue && activeUntil.HasValue
				&& activeFrom.Value > activeUntil.Value)
			{
                throw new Exception(_resHelper.GetTypeString("Error.ActiveFromAfterActiveUntil"));
			}

			var state = catalogObject["SPSCommonClassBase"].Field<int?>("State");

			// These two checks apply only when State is 1001: ActiveUntil must not be before
			// today's local midnight converted to UTC, and ActiveFrom must not be after it.
			if (state.HasValue
				&& state.Value == 1001
				&& activeUntil.HasValue
				&& activeUntil.Value < DateTime.Today.ToUniversalTime())
			{
				throw new Exception(_resHelper.GetTypeString("Error.ActiveUntilTodayOrLater"));
			}

			if (state.HasValue
				&& state.Value == 1001
				&& activeFrom.HasValue
				&& activeFrom.Value > DateTime.Today.ToUniversalTime())
			{
				throw new Exception(_resHelper.GetTypeString("Error.ActiveFromTodayOrEarlier"));
			}

			if (catalogClassBase.IsNull("Name"))
			{
				throw new Exception(_resHelper.GetTypeString("Error.Name.Required"));
			}

			if (catalogClassBase.IsNull("Currency"))
			{
				throw new Exception(_resHelper.GetTypeString("Error.Currency.Required"));
			}

            SetCatalogRanking(catalogObject);

			// Only top-level items (null Parent) that are not deleted or detached are checked. Two
			// such items with the same Service Guid throw, while nested items may repeat it.
			if (catalogObject.ObjectDataSet.Tables.Contains("SVCPortfolioClassServiceItem"))
			{
				var catalogItemObjectIds = new System.Collections.Generic.List<Guid>();

				for (int i = 0; i < catalogObject.GetFragmentCount("SVCPortfolioClassServiceItem"); i++)
				{
					System.Data.DataRow itemFragment = catalogObject["SVCPortfolioClassServiceItem", i];

					if (itemFragment.RowState == System.Data.DataRowState.Deleted || itemFragment.RowState == System.Data.DataRowState.Detached)
						continue;

					if (!itemFragment.IsNull("Parent"))
						continue;
					
					var idToCheck = (Guid)itemFragment["Service"];
					if (catalogItemObjectIds.Contains(idToCheck))
					{
						throw new Exception(_resHelper.GetTypeString("Error.DuplicatedCataloItems"));
					}

					catalogItemObjectIds.Add(idToCheck);
				}
			}

            // Reached only when every check above passes, and it receives the same
            // CatalogItemsToDelete list instance that this validator holds.
            Portal.WebUI.Utility.ServiceHelper.ClearPortfolioClassServiceItemsBeforeDeletion(catalogObject, CatalogItemsToDelete);
		}

		private static void SetCatalogRanking(SPSObject spsObject)
		{
			// A Ranking that parses to 0, whether stored as 0 or falling back to 0, is replaced by
			// the table's highest Ranking plus one. With a maximum of 7 the portfolio gets 8, and
			// with a MaxRanking that parses to the fallback 0 it gets 1.
			int catalogRanking = ConvertHelper.ParseInt(spsObject["SPSPortfolioClassbase"]["Ranking"], 0);
			if (catalogRanking == 0)
			{
				// get the max ranking from PortfolioClassbae table
				System.Data.DataTable dataTable = Utility.DataLayerHelper.RunDirectSQLQuery(@"SELECT MAX(Ranking) AS MaxRanking FROM SPSPortfolioClassbase");
				int maxRanking = ConvertHelper.ParseInt(dataTable.Rows[0]["MaxRanking"], 0);
				// assign Maxranking+1 to ranking
				spsObject["SPSPortfolioClassbase"]["Ranking"] = maxRanking +1;
			}
		}

		/// <summary>
		/// Not serialized, so after deserialization the field is null and the getter starts a new
		/// empty list.
		/// </summary>
		[NonSerialized]
		private System.Collections.Generic.List<Guid> _catalogItemsToDelete;
		public System.Collections.Generic.List<Guid> CatalogItemsToDelete
		{
			get { return _catalogItemsToDelete ?? (_catalogItemsToDelete = new System.Collections.Generic.List<Guid>()); }
		}
	}
}
