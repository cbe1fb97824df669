/*
 * Lets the current user name a delegate and a delegation period through a popup. On the first
 * request the server side sets the popup header and its Clear, Cancel and Submit buttons. It also
 * limits the user picker's candidates and emits startup script that creates the client popup
 * object. Three static Ajax methods do the data work. GetCurrentUserSettings reads the stored
 * proxy and dates, UpdateDelegatePerson writes them together with the currently active proxy, and
 * ClearDelegation sets all four fields to NULL. Each writer clears the representatives cache of
 * the former delegate, and the update also clears it for the new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Ajax;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for DefineDelegate
	/// </summary>
    public class DefineDelegate : BaseUserControl
	{
		protected Popup DefineDelegatePopup;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink tblDelegatedUser;
		protected talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker startDate;
		protected talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker endDate;
		protected System.Web.UI.HtmlControls.HtmlTable mainTable;

		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
		{
			get { return this.mainTable; }
		}

		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Header and buttons are set only on the first request, so postbacks do not add the
			// buttons again.
			if (!this.IsPostBack)
			{
				this.DefineDelegatePopup.HeaderText = GetPageString("Popup.Title");
				this.InitButtons();
			}

			base.OnInit(e);
		}

		/// <summary>
		/// OnPreRender
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// Rebuilt before every render; the ID <> clause keeps the current user out of the
			// delegate candidates.
			this.tblDelegatedUser.WhereClause = string.Format("T(SPSCommonClassBase).State = 2023 AND ID <> '{0}'", SessionHelper.CurrentUserID);
			base.OnPreRender(e);
		} 
		
		/// <summary>
		/// Setup scripts
		/// </summary>
		protected override void RegisterScripts()
		{
			base.RegisterScripts();

			Ajax.Utility.RegisterTypeForAjax(typeof(DefineDelegate));
			
			// The popup's server ID becomes a global JavaScript variable holding the client
			// object, which is also stored in DefineDelegatePopup.
			string createPopupFunc = string.Format("{0} = DefineDelegatePopup = new talnerex.DefineDelegate('{1}', {0}.Buttons);", this.DefineDelegatePopup.ID, this.DefineDelegatePopup.ClientID);
            PageHelper.RegisterStartupJS(this.Page, "DefineDelegateStartupJS", createPopupFunc);
		}

		private void InitButtons()
		{
			PopupButton clearButton = new PopupButton();
			clearButton.TextResourceID = "Button.Clear";
			clearButton.OnClientClick = "OnDefineDelegateClear";
			clearButton.Tag = "clear";

			PopupButton cancelButton = new PopupButton();
			cancelButton.TextResourceID = "Button.Cancel";
			cancelButton.Tag = "cancel";

			PopupButton submitButton = new PopupButton();
			submitButton.TextResourceID = "Button.Submit";
			submitButton.OnClientClick = "OnDefineDelegateSubmit";
			submitButton.Tag = "submit";

			this.DefineDelegatePopup.Buttons.Add(clearButton);
			this.DefineDelegatePopup.Buttons.Add(cancelButton);
			this.DefineDelegatePopup.Buttons.Add(submitButton);
		}

		/// <summary>
		/// Update Delegate Person
		/// </summary>
		/// <param name="delegatorId"></param>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void UpdateDelegatePerson(string delegatorId, string startDate, string endDate)
		{
			// Dates arrive day first, then month, then a four-digit year; day and month may have
			// one or two digits.
			string format = "d/M/yyyy";

			// Without a signed-in user nothing is read or written.
			if (SessionHelper.CurrentUserID == Guid.Empty)
				return;

			// Guid.Empty here means no delegate and is stored as NULL below.
			Guid delegatorGuid = ConvertHelper.ParseGuid(delegatorId, Guid.Empty);

			DateTime sDate = DateTime.MinValue;
			DateTime eDate = DateTime.MinValue;

			// A missing date, or one that fails to parse, leaves MinValue, because TryParseExact
			// sets its out value to MinValue on failure; MinValue is stored as NULL below.
			if (!string.IsNullOrEmpty(startDate))
			{
				if (DateTime.TryParseExact(startDate, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out sDate))
				{
					sDate = ConvertHelper.LocalTimeToUTC(sDate);
				}
			}

			if (!string.IsNullOrEmpty(endDate))
			{
				if (DateTime.TryParseExact(endDate, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out eDate))
				{
					eDate = ConvertHelper.LocalTimeToUTC(eDate);
				}
			}

			using (new SpsBizLogicSecurityContext())
			{
				// Loads just the four delegation fields of the current user under the security
				// context, so the old proxy can be read before it is overwritten.
				SPSFragment fragment = FragmentRequest.GetSPSFragment(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
					SessionHelper.CurrentUserID,
					"ProxyPerson, DelegationStartDate, DelegationEndDate, ActualProxyPerson"
					);

				// Read before the assignment below so the former delegate's cache can be cleared
				// after the update.
				Guid prevDelegate = ConvertHelper.ParseGuid(fragment["ProxyPerson"], Guid.Empty);

				fragment["ProxyPerson"] = delegatorGuid == Guid.Empty ? DBNull.Value : (object)delegatorGuid;
				fragment["DelegationStartDate"] = sDate == DateTime.MinValue ? DBNull.Value : (object)sDate;
				fragment["DelegationEndDate"] = eDate == DateTime.MinValue ? DBNull.Value : (object)eDate;
				// The new ProxyPerson becomes the active proxy only if the period has begun and
				// has not ended; otherwise the field is NULL. Begun means no start date, or a
				// start at or before today's UTC value. Not ended means no end date, or an end
				// later than one day before that. A start date of tomorrow therefore gives NULL.
				fragment["ActualProxyPerson"] =
					(sDate <= DateTime.Today.ToUniversalTime() || sDate == DateTime.MinValue)
					&& (eDate > DateTime.Today.ToUniversalTime().AddDays(-1) || eDate == DateTime.MinValue)
						? fragment["ProxyPerson"] : DBNull.Value;

				fragment.Update();

				// The former and the new delegate both have their representatives cache cleared;
				// if they are the same user it is cleared twice.
				if (prevDelegate != Guid.Empty)
				{
					SessionHelper.ClearUserRepresentativesCache(prevDelegate);
				}

				if(delegatorGuid != Guid.Empty)
				{
					SessionHelper.ClearUserRepresentativesCache(delegatorGuid);
				}
			}
		}

		/// <summary>
		/// Gets information about current proxy person
		/// </summary>
		/// <returns>List with[0] - delegate user id, [1] - delegation start date, [2] - delegation end date</returns>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static List<string> GetCurrentUserSettings()
		{
			// Always returns three strings: the proxy ID (the text of Guid.Empty when there is
			// none), then the local start date and the local end date, each an empty string when
			// missing.
			List<string> result = new List<string>();
			DataTable table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"), "ProxyPerson, DelegationStartDate, DelegationEndDate",
				string.Format("ID = '{0}'", SessionHelper.CurrentUserID));

			Guid proxyPerson = Guid.Empty;
			DateTime delegationStart = DateTime.MinValue;
			DateTime delegationEnd = DateTime.MinValue;

			// Any row count other than exactly one keeps the defaults, so an unknown user reads as
			// having no delegation.
			if(table.Rows.Count == 1)
			{
				DataRow row = table.Rows[0];
				
				proxyPerson = ConvertHelper.ParseGuid(row["ProxyPerson"], Guid.Empty);
				delegationStart = ConvertHelper.ParseDateTime(row["DelegationStartDate"], DateTime.MinValue);
				delegationEnd = ConvertHelper.ParseDateTime(row["DelegationEndDate"], DateTime.MinValue);
			}

			result.Add(proxyPerson.ToString());
			// Dates are stored in UTC and converted back to local time; ToString uses the server
			// thread's culture.
			result.Add(delegationStart == DateTime.MinValue ? string.Empty : ConvertHelper.UTCtoLocalTime(delegationStart).ToString());
			result.Add(delegationEnd == DateTime.MinValue ? string.Empty : ConvertHelper.UTCtoLocalTime(delegationEnd).ToString());

			return result;
		}

		/// <summary>
		/// Clear current proxy person
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void ClearDelegation()
		{
			Guid userId = SessionHelper.CurrentUserID;

			if (userId != Guid.Empty)
			{
				DataTable table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"), "ProxyPerson",
					string.Format("ID = '{0}'", userId));
				// The previous proxy is read before the update so its cache can be cleared once
				// the fields are nulled.
				Guid prevDelegate = table.Rows.Count == 1 ? ConvertHelper.ParseGuid(table.Rows[0]["ProxyPerson"], Guid.Empty) : Guid.Empty;

				// One update sets all four delegation fields to NULL on the current user's record;
				// there is no new delegate, so only the former one's cache is cleared.
				UpdateQueryCommand command = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
					"ProxyPerson, DelegationStartDate, DelegationEndDate, ActualProxyPerson",
					string.Format("Null as ProxyPerson, Null as DelegationStartDate, Null as DelegationEndDate, Null as ActualProxyPerson"),
					string.Format("ID = '{0}'", userId));

				command.Execute();

				if (prevDelegate != Guid.Empty)
				{
					SessionHelper.ClearUserRepresentativesCache(prevDelegate);
				}
			}
		}
	}
}
