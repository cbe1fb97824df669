using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using System.Reflection;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client;
using talnerex.Portal.UI.Components;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI
{
	/// <summary>
	/// Summary description for BasePage.
	/// </summary>
	public class BasePage : Page
	{
		/// <summary>
		/// The page name and resource assembly come from the base type of the runtime type, which
		/// for an .aspx page is the code-behind class rather than the generated page class;
		/// GetPageString looks up resources under that name.
		/// </summary>
		public BasePage()
		{
			Type type = this.GetType().BaseType;
			_pageName = type.FullName;
			_resourceAssembly = type.Assembly;
		}

		private readonly Assembly _resourceAssembly;
		private readonly string _pageName;

		private bool _registerLanguageChangeConfirmation;
		public bool RegisterLanguageChangeConfirmation
		{
			get { return _registerLanguageChangeConfirmation; }
			set { _registerLanguageChangeConfirmation = value; }
		}

		#region member variables

		private string _isButtonBackViewStateKey = "IsButtonBack";

		private PageEmbeddabilityType _embeddability = GlobalConfigurationProvider.Instance.SecurityConfiguration.PagesEmbeddability;
		private string _embeddabilityAllowedOrigin = GlobalConfigurationProvider.Instance.SecurityConfiguration.PagesEmbeddabilityAllowedOrigin;
		#endregion

		#region Properties

		public virtual bool KeepOnSavingNavigationHistory
		{
			get { return false; }
		}

		/// <summary>
		/// Determines if the current page request has been opennede using a link,
		/// outside the portal web site. In such scenarios we could have special
		/// behavior at the end of any processing/saving from the pages
		/// </summary>
		public bool OpennedFromExternalLink
		{
			// Counts as external when there is no referrer or the referrer path lacks
			// "SPS/Portal/"; the match is case-sensitive.
			get { return this.Request.UrlReferrer == null || this.Request.UrlReferrer.AbsolutePath.IndexOf("SPS/Portal/") == -1; }
		}

		public string PageName
		{
			get { return _pageName; }
		}

		public string BackUrl
		{
			get
			{
				return ViewState["BackUrl"] is String ? (string)ViewState["BackUrl"] : string.Empty;
			}

			set
			{
				ViewState["BackUrl"] = value;
			}
		}

		public bool IsButtonBack
		{
			// Stored in Session rather than ViewState, so the flag survives the redirect made by
			// NavigateBack; it reads false until something has set it.
			get { return (Session[_isButtonBackViewStateKey] != null ? (bool)Session[_isButtonBackViewStateKey] : false); }
		}

		public virtual Guid TabulatorId
		{
			get
			{
				return ConvertHelper.ParseGuid(Request.QueryString["TabulatorID"], Guid.Empty);
			}
		}

		public virtual Guid CategoryID
		{
			get
			{
				return ConvertHelper.ParseGuid(Request.QueryString["CategoryID"], Guid.Empty);
			}
		}

		/// <summary>
		/// Specifies the embeddability configuration for the web page
		/// </summary>
		/// <remarks>Allow hooking the portal into an IFRAME</remarks>
		public PageEmbeddabilityType Embeddability
		{
			get
			{
				return _embeddability;	
			}
			set
			{
				_embeddability = value;
			}
		}

		public string EmbeddabilityAllowedOrigin
		{
			get
			{
				return _embeddabilityAllowedOrigin;
			}
			set
			{
				_embeddabilityAllowedOrigin = value;
			}
		}

		protected virtual string DefaultReturnPageUrl
		{
			get { return string.Empty; }
		}

		#endregion Properties

		#region Implementation
		/// <summary>
		/// Validates the anti-XSRF key and emits the X-Frame-Options header before the page is loaded
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreLoad( EventArgs e )
		{
			// Runs in PreLoad, after ViewState has been restored, so the anti-XSRF key stored in
			// ViewState is available to check.
			MalwarePreventionUtility.ValidateAntiXsrfKey(this, ViewState);
			GenerateXFrameOptionsHeader();
			base.OnPreLoad( e );
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!this.IsPostBack)
			{
				// Only the first GET records the referrer; on postbacks the referrer would be this
				// page itself.
				this.BackUrl = this.Request.ServerVariables["HTTP_REFERER"];
			}
			
			base.OnLoad(e);
		}

		protected override void OnPreInit(EventArgs e)
		{
			//protect against IIS hacking by case changing
			if (Request.Url.AbsolutePath.IndexOf("/SPS/Portal") == -1)
			{
				string url = Request.Url.AbsoluteUri;
				int index = url.IndexOf("/SPS/Portal", StringComparison.CurrentCultureIgnoreCase);
				if (index > 0)
				{
					url = url.Substring(0, index) + "/SPS/Portal/" + url.Substring(index + "/SPS/Portal/".Length);
					Response.Redirect(url);
				}
			}

			//initial base page init
			InitUserTheme();
			
			base.OnPreInit(e);
		}

		protected override void OnInit( EventArgs e )
		{
			MalwarePreventionUtility.ValidateCrossSiteRequestForgery(this);

			// A past absolute expiry, a negative Expires value and no-cache together keep browsers
			// and proxies from serving a stale copy of the page.
			Response.ExpiresAbsolute = DateTime.Now.AddDays(-1);
			Response.Expires = -1500;
			Response.CacheControl = "no-cache";

			// History is recorded at PreRenderComplete so it reflects the final state of the page
			// after all event handlers have run.
			this.PreRenderComplete += new EventHandler(BasePage_PreRenderComplete);

			InitMetaSection();

			base.OnInit( e );
		}
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			RegisterScripts();
		}

		void BasePage_PreRenderComplete(object sender, EventArgs e)
		{
			// The flag is reset only on a first GET, so a page reached through NavigateBack keeps
			// it set across its own postbacks.
			NavigationHistory.Add(this.Page);

			if (!this.IsPostBack)
				Session[_isButtonBackViewStateKey] = false;
		}
		#endregion

		#region HTTP Headers
		protected virtual void GenerateXFrameOptionsHeader()
		{
			MalwarePreventionUtility.GenerateXFrameOptionsHeader(this, 
				this.Embeddability, 
				this.EmbeddabilityAllowedOrigin);
		}
		#endregion

		#region BreadcrumbsHelper
		/// <summary>
		/// Gets the parent tabulators and creates Breadcrumbs
		/// Goes thru the list in reverse order and builds the Breadcrumb navigation
		/// </summary>
		/// <param name="parentTabulators">A list of <see cref="BLClient.Tabulator" /> containing the Parent Tabulator tree (Current one not included) </param>
		/// <returns>A list of BreadCrumbsInfo created from the Parent Tabulators list passed on </returns>
		public virtual List<NavigationItem> GetBreadCrumsItemsFromParentTabulators(List<TabulatorInfo> parentTabulators)
		{
			List<NavigationItem> breadCrumbsItems = new List<NavigationItem>();

			if (parentTabulators != null && parentTabulators.Count > 0)
			{
				// The input runs from the nearest parent to the root, so iterating backwards
				// yields breadcrumbs in root-first order; a null or empty list gives an empty
				// result.
				for (int i = parentTabulators.Count - 1; i >= 0; i--)
				{
					string url = UrlHelper.BuildUrlForTabulator(parentTabulators[i]);
					breadCrumbsItems.Add(new NavigationItem(url, parentTabulators[i].Title));
				}
			}

			return breadCrumbsItems;
		}
		#endregion
		#region BreadCrumpNavigation
		/// <summary>
		/// Gets the BreadCrumb item near the breadcrump control must be overriden in pages.
		/// </summary>
		/// <returns>A list of <see cref="BreadCrumbsInfo"/> which has the BreadCrump Navigation Items </returns>
		public virtual List<NavigationItem> GetBreadCrumpNavigationItems()
		{
			// Returns null, meaning no items; pages are expected to override this.
			return null;
		}

		#endregion
		#region Navigate Back
		public void NavigateBack()
		{
			// The first removal drops the current page's entry so that BackUrl points to the
			// previous one. The second removal drops that entry too, because the target page adds
			// itself again on load.
			BreadcrumbsHelper.RemoveLastUrl();
			string backUrl = BreadcrumbsHelper.BackUrl;
			if (!String.IsNullOrEmpty(backUrl))
			{
				BreadcrumbsHelper.RemoveLastUrl();
				Session[_isButtonBackViewStateKey] = true;
				Response.Redirect(backUrl);
			}
			else if (!String.IsNullOrEmpty(BackUrl))
			{
				Response.Redirect(BackUrl);
			}
		}
		#endregion
		#region Register Scripts
		protected virtual void RegisterScripts()
		{
			PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/_Scripts/jquery.js"));
			PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/_Scripts/json2.js"));
			PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/Portal/Scripts/General.js"));
			PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/Controls/GlobalControl.js"));

			// The time-zone resolver script is registered only until the client's time zone is
			// stored in Session.
			if (Session["ClientTimeZone"] == null)
			{
				Ajax.Utility.RegisterTypeForAjax(typeof(talnerex.SPS.WebUI.Components.Utility.UserTimeZone));
				talnerex.SPS.WebUI.Components.Logic.ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Utility/UserTimeZoneResolver.js", true);
			}
		}
		#endregion

		#region Resources
		/// <summary>
		/// Gets the resource with the given id depending on the language
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual string GetPageString(string id)
		{
			return GRM.GetString(_resourceAssembly, _pageName, id);
		}

		/// <summary>
		/// Gets the resource with the given id depending on the language
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual string GetPageString(string id, params object[] args)
		{
			// The localized text is used as a format string, so braces in the resource must match
			// the args.
			return GRM.GetFormat(GRM.GetString(_resourceAssembly, _pageName, id), args);
		}
		#endregion

		#region Themes
		// Applies the portal theme from the global configuration.
		public virtual void InitUserTheme()
		{
			this.Page.Theme = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.PortalTheme;
		}
		#endregion

		#region HTML Meta Section

		protected void InitMetaSection()
		{
			// Pages without a runat="server" head get no meta tag.
			if (this.Header == null)
				return;

			HtmlMeta metaOption = this.GetBrowserCompatibilityMetaSection();

			if (metaOption == null)
			{
				metaOption = new HtmlMeta();
				metaOption.Attributes.Add("http-equiv", "X-UA-Compatible");
				// Used only when a subclass supplies no meta element of its own.
				metaOption.Attributes.Add("content", "IE=EmulateIE8");
			}

			this.Header.Controls.Add(metaOption);
		}

		protected virtual HtmlMeta GetBrowserCompatibilityMetaSection()
		{
			return null;
		}
		#endregion

		#region Control's methods

		/// <summary>
		/// Added after the base child controls so the confirmation dialog ends up at the end of the
		/// page's control tree.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			if (RegisterLanguageChangeConfirmation)
			{
				AddLanguageChangeConfirmationToControls();
			}
		}

		#endregion

		
		#region Language Change Dialog Control
		private void AddLanguageChangeConfirmationToControls()
		{
			Confirmation confirmationControl = new Confirmation();

			confirmationControl.MessageType = ConfirmationType.Question;
			confirmationControl.ID = "LanguageChangeConfirmation";

			PopupButton cancelB = new PopupButton();
			cancelB.TextResourceID = "Button.Cancel";
			confirmationControl.Buttons.Add(cancelB);

			PopupButton changeB = new PopupButton();
			changeB.TextResourceID = "Button.Change";
			// The tag marks the confirming button; the cancel button has none.
			changeB.Tag = "change";
			confirmationControl.Buttons.Add(changeB);

			confirmationControl.HeaderTextResourceID = "Confirm.LanguageChange.Title";
			confirmationControl.MessageResourceID = "Confirm.LanguageChange.Text";
			
			this.Controls.Add(confirmationControl);
		}
		#endregion
	}
}
