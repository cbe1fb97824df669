/*
 * Lets a service's stock tab point at either a SKU article or a software article, and shows
 * related items for the chosen one. Two radio buttons switch the mode. InitControls enables the
 * matching link and sets the related list's SKU flag, and each handler clears the other link so
 * only one reference is kept. Any reference change refreshes the related items grid. The first
 * request picks the mode from the stored Software value and loads the supplier of the article's
 * master contract.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
	using talnerex.Portal.Common.DataContracts;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
	using talnerex.Portal.WebUI.DlgControls.ServiceCommon;

	public class Stock : ServiceBaseUserControl
	{
		protected RelatedItemsList RelatedItemsListControl;
		protected TextBoxLink SupplierTextBoxLink;
		protected TextBoxLink SPSArticleClassBaseSKU;
		protected TextBoxLink SPSArticleClassBaseSoftware;

		protected RadioButton SkuRadioButton;
		protected RadioButton SoftwareRadioButton;

		private bool IsPageFirstLoad
		{
			get
			{
				if (this.ViewState["IsPageFirstLoad"] == null)
				{
					this.ViewState["IsPageFirstLoad"] = true;
				}

				return (bool)this.ViewState["IsPageFirstLoad"];
			}

			set
			{
				this.ViewState["IsPageFirstLoad"] = value;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Subscribe to TextBoxLink event handlers.
			this.SPSArticleClassBaseSKU.ReferenceChanged += this.SPSArticleClassBaseSKUReferenceChanged;
			this.SPSArticleClassBaseSoftware.ReferenceChanged += this.SPSArticleClassBaseSoftwareReferenceChanged;

			// Subscribe to RadioButton event handlers.
			this.SkuRadioButton.CheckedChanged += this.SkuRadioButtonCheckedChanged;
			this.SoftwareRadioButton.CheckedChanged += this.SoftwareRadioButtonCheckedChanged;
			// Restricts the software picker's choices to objects whose OU equals this fixed ID.
			this.SPSArticleClassBaseSoftware.WhereClause = "T(SPSCommonClassBase).OU = '4DF735F2-B4BC-4CE8-92EE-60F40FCF5653'";
			base.OnInit(e);
		}

		private void SPSArticleClassBaseSoftwareReferenceChanged(object sender, System.EventArgs e)
		{
			this.RelatedItemsListControl.RefreshGrid();
		}

		private void SPSArticleClassBaseSKUReferenceChanged(object sender, System.EventArgs e)
		{
			this.RelatedItemsListControl.RefreshGrid();
		}

		private void SoftwareRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			this.InitControls(false);
			// Clearing both the ID and the text drops the SKU reference from the object and from
			// the visible box.
			this.SPSArticleClassBaseSKU.ReferencedFragmentID = Guid.Empty;
			this.SPSArticleClassBaseSKU.TextBox.Text = string.Empty;
			this.RelatedItemsListControl.RefreshGrid();
		}

		private void SkuRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			this.InitControls(true);
			this.SPSArticleClassBaseSoftware.ReferencedFragmentID = Guid.Empty;
			this.SPSArticleClassBaseSoftware.TextBox.Text = string.Empty;
			this.RelatedItemsListControl.RefreshGrid();
		}

		protected override void OnLoad(EventArgs e)
		{
			if (this.IsPageFirstLoad)
			{
				this.SoftwareRadioButton.Text = this.GetPageString("Software");
				this.SkuRadioButton.Text = this.GetPageString("SKU");

				// A Software value that parses to Guid.Empty selects SKU mode; any other value
				// selects software mode.
				var isSKUAssets = ConvertHelper.ParseGuid(this.DataObject["SPSArticleClassBase"]["Software"], Guid.Empty) == Guid.Empty;

				this.SkuRadioButton.Checked = isSKUAssets;
				this.SoftwareRadioButton.Checked = !isSKUAssets;

				this.InitControls(isSKUAssets);
				this.LoadSupplier();

				this.IsPageFirstLoad = false;
			}

			base.OnLoad(e);
		}

		private void InitControls(bool skuEnabled)
		{
			this.SkuRadioButton.Checked = skuEnabled;
			this.SoftwareRadioButton.Checked = !skuEnabled;

			this.RelatedItemsListControl.ShowSKUAssets = skuEnabled;

			this.SPSArticleClassBaseSKU.Enabled = skuEnabled;
			this.SPSArticleClassBaseSoftware.Enabled = !skuEnabled;

			// Applies a white background to the supplier box on every mode change as well as on
			// first load.
			this.SupplierTextBoxLink.TextBox.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
		}

		private void LoadSupplier()
		{
			// The supplier is read through the article's MasterContract relation. Despite its
			// name, contractField holds the supplier ID, and the link is left untouched when it is
			// Guid.Empty.
			Guid articleField = ConvertHelper.ParseGuid(this.DataObject["SPSArticleClassBase"]["ID"]);
			Guid contractField = ConvertHelper.ParseGuid(ClassReader.GetValue(PortalConsts.ClassNameSPSArticleClassBase, articleField, "MasterContract.Supplier"), Guid.Empty);

			if (contractField != Guid.Empty)
			{
				this.SupplierTextBoxLink.ReferencedFragmentID = contractField;
			}
		}
	}
}
