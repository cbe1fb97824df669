/*
 * The first step of an assign-services wizard, which picks a recipient user, a cost center and a
 * portfolio selection mode and keeps them in the AssignServicesInfo shared as UserData.CustomData.
 * On the wizard's first load it queries the first selected object to prefill the recipient and to
 * record an incident computer. Changing the recipient looks up that user's cost center.
 * ValidatePageData rejects an empty recipient or cost center before CollectPageData writes the
 * choices back into the order.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	public class FirstPage : WizardDataPageControl<AssignServicesInfo>
	{
		protected TextBoxLink RecipientTextBoxLink;
		protected TextBoxLink CostCenterTextBoxLink;
		protected RadioButton PreferredPortfolio;
		protected RadioButton UserPortfolio;
		protected RadioButton AnyPortfolio;

		protected override void OnInit(EventArgs e)
		{
			// Cost center is refreshed only through this event, so a recipient restored on load
			// does not overwrite a saved cost center.
			RecipientTextBoxLink.ReferenceChanged += RecipientTextBoxLink_ReferenceChanged;

			base.OnInit(e);
		}

		public override bool RequiresDataContext
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The user's CostCenter value is read via ClassReader; a missing or unparsable value
		/// becomes Guid.Empty, which ValidatePageData then rejects. CollectPageData later sets the
		/// delivery user again from the same recipient.
		/// </summary>
		private void RecipientTextBoxLink_ReferenceChanged(object sender, EventArgs e)
		{
			// only set cost center when referenced user changed
			CostCenterTextBoxLink.ReferencedFragmentID = ConvertHelper.ParseGuid(
				ClassReader.GetValue("SPSUserClassBase", RecipientTextBoxLink.ReferencedFragmentID,
				"T(SPSCommonClassBase).CostCenter"), Guid.Empty);
			// set delivery user to the selected one
			UserData.CustomData.Order.DeliveryUserID = RecipientTextBoxLink.ReferencedFragmentID;
		}

		protected override void OnWizardLoad()
		{
			ServiceCatalogConfigurationAttributes config = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

			// The filter is added only when the status list is non-empty, and the list text is
			// placed verbatim inside the "not in (...)" clause.
			if (config.ExcludeUsersWhereStatusIn.Length > 0)
			{
				RecipientTextBoxLink.WhereClause = string.Format("T(SPSCommonClassBase).State not in ({0})", config.ExcludeUsersWhereStatusIn);
			}

			if (IsWizardFirstLoad)
			{
				// ISNULL takes the user's own ID when the selected object is a user, otherwise the
				// activity's initiator.
				FragmentRequestBase fragmentRequest = new FragmentRequestBase("SPSCommonClassBase", ColumnSelectOption.RequestedColumns, "ISNULL(T(SPSUserClassBase).ID, T(SPSActivityClassBase).Initiator) as UserID, " +
					"T(SPSActivityClassIncident).Asset.T(SPSComputerClassBase).ID As IncidentComputer")
				{
					Where = string.Format("[Expression-ObjectID]='{0}'", UserData.SelectObjects[0].ObjectId)
				};

				fragmentRequest.Load();

				// Rows[0] assumes the query found the selected object; an empty result throws
				// here.
				DataRow row = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows[0];

				RecipientTextBoxLink.ReferencedFragmentID = ConvertHelper.ParseGuid(row["UserID"], Guid.Empty);

				Guid? userId = row.Field<Guid?>("UserID");
				Guid? incidentComputer = row.Field<Guid?>("IncidentComputer");
				// Both values are stored together, so an incident without a resolved user records
				// neither.
				if (incidentComputer.HasValue && userId.HasValue)
				{
					UserData.CustomData.IncidentComputer = incidentComputer.Value;
					UserData.CustomData.IncidentInitiator = userId.Value;
				}
			}

			// Returning to this page without a postback restores the controls from the saved
			// order; modes outside the three cases leave every radio button as it was.
			if (!IsPagePostBack && !IsWizardFirstLoad)
			{
				RecipientTextBoxLink.ReferencedFragmentID = UserData.CustomData.Order.RecipientID;
				CostCenterTextBoxLink.ReferencedFragmentID = UserData.CustomData.Order.CostCenterID;

				switch (UserData.CustomData.CatalogSelection)
				{
					case PortfolioSelectionMode.PreferredPortfolio:
						PreferredPortfolio.Checked = true;
						break;
					case PortfolioSelectionMode.UserPortfolios:
						UserPortfolio.Checked = true;
						break;
					case PortfolioSelectionMode.AnyPortfolios:
						AnyPortfolio.Checked = true;
						break;
				}
			}
			RecipientTextBoxLink.TextBox.BackColor = Color.FromArgb(255, 255, 205);
			CostCenterTextBoxLink.TextBox.BackColor = Color.FromArgb(255, 255, 205);

			base.OnWizardLoad();
		}

		public override bool ValidatePageData()
		{
			if (RecipientTextBoxLink.ReferencedFragmentID == Guid.Empty)
			{
				RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Recipient"));
				return false;
			}

			if (CostCenterTextBoxLink.ReferencedFragmentID == Guid.Empty)
			{
				RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.CostCenter"));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Collects the user data from the wizard pages.
		/// </summary>
		public override void CollectPageData()
		{
			AssignServicesInfo wizInf = UserData.CustomData;
			wizInf.Order.RecipientID = RecipientTextBoxLink.ReferencedFragmentID;
			wizInf.Order.DeliveryUserID = RecipientTextBoxLink.ReferencedFragmentID; // Normally, the recipient is also the user who gets the delivery
			wizInf.Order.CostCenterID = CostCenterTextBoxLink.ReferencedFragmentID;
			wizInf.RecipientName = RecipientTextBoxLink.TextBox.Text;
			wizInf.CostCenterName = CostCenterTextBoxLink.TextBox.Text;

			// Preferred is the fallback when neither other radio button is checked.
			PortfolioSelectionMode newSelection = PortfolioSelectionMode.PreferredPortfolio;
			if (UserPortfolio.Checked)
			{
				newSelection = PortfolioSelectionMode.UserPortfolios;
			}
			else if (AnyPortfolio.Checked)
			{
				newSelection = PortfolioSelectionMode.AnyPortfolios;
			}

			// A changed mode clears earlier collected data before the new mode is stored, while
			// cached services and rows are reset on every collect.
			if (wizInf.CatalogSelection != newSelection)
			{
				wizInf.Clear();
			}
			wizInf.CatalogSelection = newSelection;
			wizInf.CurrentServices = null;
			wizInf.ServiceRows = null;

			base.CollectPageData();
		}
	}
}
