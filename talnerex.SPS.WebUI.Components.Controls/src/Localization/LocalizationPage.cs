/*
 * Shows one attribute of a session-held object in several languages, with one flag button per
 * language and one editor for the value. On the first request it copies the query-string
 * parameters into ViewState. It then asks AjaxLocalizationService for the attribute's per-culture
 * data, keeps only the configured supported languages, puts the pulled session value into the
 * current culture's entry, rewrites the icon paths and binds the button repeater. On every request
 * it adds the editor control chosen by ControlToRender and writes the identifiers into client-side
 * script variables. During PreRender it registers the page scripts and exposes
 * AjaxLocalizationService to Ajax calls from the client.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.Utility;
using talnerex.SPS.Security;
using Ajax;
using Resources = talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Forms.Global;
using static talnerex.SPS.WebUI.Components.Forms.Global.AjaxLocalizationService;
using Valnonex.Contracts.Platform.Globalization;
using talnerex.SPS.Utility.GlobalConfiguration;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Localization
{
	public class LocalizationPage : System.Web.UI.Page
	{
		/// <summary>
		/// Resource lookups are scoped to this page type, and GetPageString reads keys through this
		/// helper.
		/// </summary>
		private static readonly WebUI.Resources.ResHelper Resource = WebUI.Resources.GRM.GetHelper(typeof (LocalizationPage));
		private const string CultureIconsFolderPath = "/SPS/images/icons/24x24/";
		private const string OkIconPath = "/SPS/images/icons/16x16/ok.png";
		
		/// <summary>
		/// Each of these ViewState-backed properties is written once by InitializeFromQueryString
		/// on the first request and read back on postbacks. The getter returns null when nothing is
		/// stored under its key.
		/// </summary>
		protected string ObjectSessionId
		{
			get { return ViewState["ObjectSessionId"] as String; }
			set { ViewState["ObjectSessionId"] = value; }
		}
		protected string AttributeName
		{
			get { return ViewState["AttributeName"] as String; }
			set { ViewState["AttributeName"] = value; }
		}
		protected string AdditionalAttributeName
		{
			get { return ViewState["AdditionalAttributeName"] as String; }
			set { ViewState["AdditionalAttributeName"] = value; }
		}
		protected string ClassId
		{
			get { return ViewState["ClassId"] as String; }
			set { ViewState["ClassId"] = value; }
		}
		/// <summary>
		/// The ViewState key "ObjectTypeId" matches the query parameter name, not the property
		/// name.
		/// </summary>
		protected string TypeID
		{
			get { return ViewState["ObjectTypeId"] as String; }
			set { ViewState["ObjectTypeId"] = value;  }
		}
		protected string FragmentId
		{
			get { return ViewState["FragmentId"] as String; }
			set { ViewState["FragmentId"] = value; }
		}
		protected string ControlToRender
		{
			get { return ViewState["ControlToRender"] as String; }
			set { ViewState["ControlToRender"] = value; }
		}
		/// <summary>
		/// Gets the page string key.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetPageString(string key)
		{
			return Resource.GetTypeString(key);
		}
		
		protected System.Web.UI.HtmlControls.HtmlGenericControl languageSelectContainer;
		protected System.Web.UI.WebControls.Repeater LanguageButtonRepeater;
		protected System.Web.UI.HtmlControls.HtmlGenericControl itemControl;
		
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// jQuery is registered during Init, before the page's own scripts are registered in
			// OnPreRender.
			ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/jquery.js", false);
			base.OnInit(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				InitializeFromQueryString();

				// This runs only on first load; the repeater is rebuilt from ViewState on postback
				// rather than queried again.
				FragmentAttribute localizedInformation = AjaxLocalizationService.GetAttributeCultureInfo(ObjectSessionId, AttributeName, ClassId, FragmentId);
				Title = localizedInformation.DisplayName;

				// The List constructor gives a new list over the same items, so RemoveAll below
				// does not touch localizedInformation's collection. Edits made to the items, such
				// as AttributeValue and IconPath, do show through it.
				List<AttributeCultureInfo> cultureInfoList = new List<AttributeCultureInfo>(localizedInformation.AttributeCultuesInfo);
				// An entry is kept only if its CultureIso exactly equals, with case counting, the
				// two-letter ISO name of some supported language. For example, "de" survives only
				// when German is configured. "DE" or "de-DE" would be removed.
				cultureInfoList.RemoveAll(attributeInfo =>
				{
					foreach (LanguageInfo supportedLanguage in GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.SupportedLanguages)
					{
						if (attributeInfo.CultureIso == supportedLanguage.Language.TwoLetterISOLanguageName)
						{
							return false;
						}
					}
					return true;
				});

				// Find returns the first entry flagged CurrentCulture, or null when the filter
				// removed it or none is flagged.
				AttributeCultureInfo currentCultureAttributeInfo = cultureInfoList.Find(cultureAttributeInfo => cultureAttributeInfo.CurrentCulture);

				// When both the current-culture entry and the value pulled for the session exist,
				// that value replaces the fetched one. The button and hidden field for that
				// culture then show it. Otherwise the fetched values stay as they are.
				string currentAttributeValue = AjaxLocalizationService.Pull(ObjectSessionId);
				if (currentCultureAttributeInfo != null && currentAttributeValue != null)
				{
					currentCultureAttributeInfo.AttributeValue = currentAttributeValue;
				}

				// Only the file name after the last '/' is kept, then prefixed with the 24x24
				// folder. For example, "/img/flags/de.png" becomes
				// "/SPS/images/icons/24x24/de.png". A path with no '/' gives LastIndexOf -1, so
				// the whole string is kept.
				cultureInfoList.ForEach
				(
					ci => ci.IconPath = string.Format("{0}{1}", CultureIconsFolderPath, ci.IconPath.Substring(ci.IconPath.LastIndexOf('/') + 1))
				);

				LanguageButtonRepeater.DataSource = cultureInfoList;
				LanguageButtonRepeater.DataBind();
			}

			// Added on every load: neither the editor control nor the script variables outlive a request.
			RenderAppropriateControl();
			RegisterGlobalVariable("g_SessionID", ObjectSessionId);
			RegisterGlobalVariable("_attributeName", AttributeName);
			RegisterGlobalVariable("_additionalAttributeName", AdditionalAttributeName);
			RegisterGlobalVariable("_classID", ClassId);
			RegisterGlobalVariable("_fragmentID", FragmentId);
			base.OnLoad(e);
		}

		private void RenderAppropriateControl()
		{
			// The match ignores case through ToLower. "input" gives a single-line text box,
			// "textarea" gives a multi-line one, and any other value gives the HTML editor.
			switch (ControlToRender.ToLower())
			{
				case "input":
					{
						itemControl.Controls.Add(new HtmlInputText());
						break;
					}
				case "textarea":
					{
						HtmlTextArea multLineText = new HtmlTextArea();
						itemControl.Controls.Add(multLineText);
						break;
					}
				default:
					{
						// The Guid constructor throws when TypeID or FragmentId is not a valid
						// GUID string, so this branch needs both parameters.
						var htmlEditor = new HtmlEditor
						{
							ID = "DescriptionEditor",
							ObjectTypeID = new Guid(TypeID),
							ObjectID = new Guid(FragmentId)
						};
						itemControl.Controls.Add(htmlEditor);
						// The tab strip is shown only when the TabStrip query value is exactly
						// "1". It is read from the query string on every request, not from
						// ViewState.
						htmlEditor.TabStripDisplay = Request.QueryString["TabStrip"] == "1";
						htmlEditor.DisplayHtmlControlIndicator = false;
						break;
					}
			}
		}

		private void RegisterGlobalVariable(string varName, string stringValue)
		{
			// Putting varName into the script key gives each variable its own block, so a later
			// call does not replace an earlier one. JavaScriptStringEncode escapes quotes and
			// backslashes and turns null into an empty string. For example, a null
			// AdditionalAttributeName gives var _additionalAttributeName = "";
			ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalVariable" + varName, String.Format("<script>var {0} = \"{1}\";</script>", varName, HttpUtility.JavaScriptStringEncode(stringValue)), false);
		}

		/// <summary>
		/// Debug.Assert checks only in debug builds. In other builds a missing parameter is simply
		/// stored as null. AdditionalAttributeName is optional and not asserted.
		/// </summary>
		private void InitializeFromQueryString()
		{
			Debug.Assert(Request.QueryString["ObjectSessionId"] != null, "ObjectSessionId is null");
			ObjectSessionId = Request.QueryString["ObjectSessionId"];
			Debug.Assert(Request.QueryString["AttributeName"] != null, "AttributeName is null");
			AttributeName = Request.QueryString["AttributeName"];
			AdditionalAttributeName = Request.QueryString["AdditionalAttributeName"];
			Debug.Assert(Request.QueryString["ClassId"] != null, "ClassId is null");
			ClassId = Request.QueryString["ClassId"];
			Debug.Assert(Request.QueryString["FragmentId"] != null, "FragmentId is null");
			FragmentId = Request.QueryString["FragmentId"];
			Debug.Assert(Request.QueryString["ObjectTypeId"] != null, "ObjectTypeId is null");
			TypeID = Request.QueryString["ObjectTypeId"];
			Debug.Assert(Request.QueryString["ControlToRender"] != null, "ControlToRender is null");
			ControlToRender = Request.QueryString["ControlToRender"];
		}
		
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			ScriptHelper.RegisterScriptFile(this, "/SPS/Controls/Localization/LocalizationPage.js", false);
			ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/Global.js", false);
			Ajax.Utility.RegisterTypeForAjax(typeof(AjaxLocalizationService), Page);
			base.OnPreRender(e);
		}

		protected void LanguageButtonRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			// Header, footer and separator items carry no data item, so they are skipped.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				AttributeCultureInfo attributeCulture = (AttributeCultureInfo)e.Item.DataItem;

				HtmlGenericControl imageContainer = (HtmlGenericControl)e.Item.FindControl("divImageContainer");

				// CurrentCulture becomes "true" or "false", and CultureIso is lower-cased. For
				// example, the current German entry with a value gives current="true" culture="de"
				// check="" userCulture="true".
				imageContainer.Attributes["current"] = Convert.ToString(DataBinder.Eval(attributeCulture, "CurrentCulture")).ToLower();
				imageContainer.Attributes["culture"] = Convert.ToString(DataBinder.Eval(attributeCulture, "CultureIso")).ToLower();

				// The check attribute is added, with an empty value, only when the culture already
				// has a non-empty value.
				if (!string.IsNullOrEmpty(Convert.ToString(DataBinder.Eval(attributeCulture,"AttributeValue"))))
				{
					imageContainer.Attributes["check"] = string.Empty;
				}

				if (Convert.ToBoolean(DataBinder.Eval(attributeCulture, "CurrentCulture")))
				{
					imageContainer.Attributes["userCulture"] = Boolean.TrueString.ToLower();
				}

				Image imageLangFlag = (Image)e.Item.FindControl("cultureFlag");
				if (imageLangFlag != null)
				{
					imageLangFlag.ImageUrl = Convert.ToString(DataBinder.Eval(attributeCulture, "IconPath"));
					// The tooltip is the .NET display name of CultureIso. The CultureInfo
					// constructor throws for a name it does not recognize.
					imageLangFlag.ToolTip = new CultureInfo(Convert.ToString(DataBinder.Eval(attributeCulture, "CultureIso"))).DisplayName;
				}

				Image imageOk = (Image)e.Item.FindControl("okImage");
				if (imageOk != null)
				{
					imageOk.ImageUrl = OkIconPath;
				}

				// Each culture's value goes into its own hidden field, so all values reach the
				// page at once.
				HiddenField hndText = (HiddenField)e.Item.FindControl("hdnText");
				if (hndText != null)
				{
					hndText.Value = Convert.ToString(DataBinder.Eval(attributeCulture, "AttributeValue"));
				}
			}
		}
	}
}
