/*
 * Drives the self-service incident form. On a first request it uses the query string to decide
 * whether the incident is new or existing, opens an object-writer session for a fresh activity
 * object and fills in defaults. On a postback it restores the new/existing flag and the incident
 * ID from the IncidentAttrs hidden field, which it writes during prerender. Where-expression
 * templates from GetExpressions are filled with the reporting and affected user IDs to limit the
 * user, asset and service pickers, and the templates are also sent to the browser in formData.
 * Submitting a new incident creates it through the incident service and journals its attachments,
 * while an existing incident only gets its HTML description updated.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Json;
using System.Linq;
using System.Text.RegularExpressions;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.BizLogic.Common.Journal;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Microsoft.JScript;
using talnerex.ServiceManager.Client;
using talnerex.ServiceManager.Common;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Components;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.Common.Components;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.Common.Html;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
	public class IncidentForm : DataBoundUserControl, ISPSBoundControlsContainer, ISessionDataContainer
	{
		/// <summary>
		/// Class ID returned by ObjectClassId, looked up once from the schema by class name.
		/// </summary>
		private static readonly Guid _activityClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");

		/// <summary>
		/// Holds the where-expression templates built by GetExpressions. The entries of each array
		/// are later joined with AND, and ReplaceUserIDs fills in the {user} and {affectedUsers}
		/// placeholders on each request. The data-contract attributes mark the class for
		/// serialization.
		/// </summary>
		[DataContract]
		[Serializable]
		private class TextBoxLinkExpressions
		{
			[DataMember]
			public string[] ReportingUserWhere { get; set; }
			[DataMember]
			public string[] AffectedUsersWhere { get; set; }
			[DataMember]
			public string[] AssetWhere { get; set; }
			[DataMember]
			public string[] AllAssetWhere { get; set; }
		}

		// Controls

		protected PortalDropDown drdUrgency;
		protected PortalDropDown drdImpact;

		protected TextBoxLink tblQuickCall;
		protected TextBoxLink tblUser;
		protected TextBoxLink tblAsset;
		protected CheckBox chkAllAssets;

		protected PortalTextBox txtSubject;

		protected AttachmentsList attachmentsList;
		protected talnerex.Portal.UI.UserControls.UploadAttachment uploadAttachment;

		protected HtmlGenericControl buttonsContainer;

		protected HtmlTable tblMainTable;

		protected TextBoxLink tblService;
		protected TreeViewTextBoxLink TreeViewTextBoxLinkCategory;

		protected PortalButton btnSubmit;

		protected HtmlTableRow ServiceLabelRow;
		protected HtmlTableRow ServiceRow;

		protected HtmlAnchor UploadAttachmentLink;

		public HtmlTableCell QuickCallLabelCell;
		public HtmlTableCell QuickCallCell;
		public HtmlTableCell SubjectLabelCell;
		public HtmlTableCell SubjectCell;
		public HtmlTableCell CategoryLabelCell;
		public HtmlTableCell CategoryCell;
		public HtmlTableCell UserLabelCell;
		public HtmlTableCell UserCell;
		public HtmlTableCell AssetLabelCell;
		protected HtmlTableCell AssetShowCell;
		public HtmlTableCell AssetCell;
		public HtmlTableCell ImpactLabelCell;
		public HtmlTableCell UrgencyLabelCell;
		public HtmlTableCell UrgencyCell;
		public HtmlTableCell ImpactCell;
		public HtmlTableCell DescriptionLabelCell;
		public HtmlTableCell DescriptionCell;
		public SpsMultiTextBoxLink SPSAffectedUser;
		public ContentEditableDiv contentEditableDiv;

		/// <summary>
		/// ID of the incident being shown or created. It is kept apart from _objectID, which names
		/// the object held in the object-writer session.
		/// </summary>
		private Guid _incidentID;
		private Guid _objectID;
		public Guid _objectTypeID;

		private SPSObject _spsObject;

		/// <summary>
		/// Rebuilt in OnLoad on every request and not kept in view state. RegisterScripts and
		/// InitTextBoxLinks dereference it, so both must run after OnLoad.
		/// </summary>
		private TextBoxLinkExpressions _expressions;

		protected Guid GlobalSessionId;
		protected bool IsUsedInTransaction;

		protected override Guid ObjectClassId
		{
			get { return _activityClassID; }
		}

		public PortalDropDown UrgencyControl
		{
			get { return drdUrgency; }
		}

		public PortalDropDown ImpactControl
		{
			get { return drdImpact; }
		}

		public TextBoxLink QuickCallControl
		{
			get { return tblQuickCall; }
		}

		public TreeViewTextBoxLink CategoryControl
		{
			get { return TreeViewTextBoxLinkCategory; }
		}

		public TextBoxLink UserControl
		{
			get { return tblUser; }
		}

		public TextBoxLink AssetControl
		{
			get { return tblAsset; }
		}


		public override HtmlTable MainTableControl
		{
			get { return tblMainTable; }
		}

		public override Control ButtonsContainer
		{
			get { return buttonsContainer; }
		}

		/// <summary>
		/// Empty when the hosting page is not a BasePage. Submit uses it to build the details URL.
		/// </summary>
		public Guid TabulatorId
		{
			get
			{
				Guid value = Guid.Empty;
				BasePage basePage = this.Page as BasePage;
				if (basePage != null)
				{
					value = basePage.TabulatorId;
				}

				return value;
			}
		}

		public bool IsNew { get; set; }

		/// <summary>
		/// Setting the ID also points the attachment list at it, so files uploaded before the
		/// incident exists are stored under the ID the incident will be created with.
		/// </summary>
		public Guid IncidentID
		{
			get { return _incidentID; }
			set
			{
				_incidentID = value;
				attachmentsList.ObjectID = value;
			}
		}

	    /// <summary>
	    /// Runs before view state loads. On a first request it sets up the category tree and
	    /// decides new versus existing. A postback instead restores both values from the hidden
	    /// field.
	    /// </summary>
	    protected override void OnInit(EventArgs e)
	    {
	        if (!IsPostBack)
	        {
	            InitCategory();
	            InitControls();
	        }
	        else // Get the ID from the hidden field
	        {
	            // The value has the form flag;guid, as written by RegisterHiddenFields. For
	            // example, 1;<guid> sets IsNew to true, and Substring(2) skips the flag and the
	            // semicolon.
	            var items = Request.Form["IncidentAttrs"];

	            IsNew = items[0] == '1';
	            IncidentID = ConvertHelper.ParseGuid(items.Substring(2));
	        }

	        // The handler is attached on every request so that a postback from the submit button
	        // reaches Submit.
	        btnSubmit.Click += btnSubmit_Click;

	        base.OnInit(e);
	    }

		/// <summary>
		/// ObjectSessionID is read from ViewState, so the session object can only be reloaded after
		/// base.LoadViewState has restored it. An invalid session leaves _spsObject unset.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);

			if (ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID))
			{
				_spsObject = LoadSPSObjectFromSession(ObjectSessionID);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			if (IsPostBack)
			{
				// A postback whose event argument is exactly CancelIncident, compared ordinally,
				// leaves the form through NavigateBack.
				if (string.CompareOrdinal(Request.Form["__EVENTARGUMENT"], "CancelIncident") == 0)
				{
					NavigateBack();
				}
			}
			else
			{
				// Only the first request creates the SPS object and opens its session; postbacks
				// reload it in LoadViewState.
				CreateNewObject();
			}

			_expressions = GetExpressions();

			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Request defaults are applied only on the first render of a new incident, so later
			// postbacks keep what the user entered.
			if (IsNew && !IsPostBack)
			{
				PrefillForm();
			}

			InitTextBoxLinks();
			// This is written after Submit may have cleared IsNew, so the next postback treats a
			// just-created incident as existing.
			RegisterHiddenFields();
			SetControlsStyle();
		    // The link gets an empty href and works through its onclick script, which is built
		    // from IncidentID, the incident type and the attachment list's ID.
		    UploadAttachmentLink.Attributes["href"] = string.Empty;
            UploadAttachmentLink.Attributes["onclick"] = SupportHelper.GetTicketUploadAttachementScript(this.IncidentID, SVMConst.IncidentTypeId, this.attachmentsList.ID);
			UploadAttachmentLink.InnerText = this.GetPageString("Attachments.UploadNewLink");

			base.OnPreRender(e);
		}

		protected override void RegisterScripts()
		{
			base.RegisterScripts();

			// Registering IncidentForm makes its Ajax methods, such as GetServicesWhereExpression,
			// callable from client script.
			Ajax.Utility.RegisterTypeForAjax(typeof(ActivityAjaxService), this.Page);
			Ajax.Utility.RegisterTypeForAjax(typeof(IncidentForm), this.Page);

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/Support/UserControls/IncidentForm.js"));


			Guid defaultCategoryId = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryIncidents;
		    var enableHtmlMode = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableHtmlMode;

			// Gives IncidentForm.js the client IDs of the controls plus settings. ctlSummary and
			// ctlSubject both name the subject box, defaultCategoryName is filled only for a new
			// incident, and expressions carries _expressions passed through CreateFrom.
			JsonObject formData = new JsonObject(
				new KeyValuePair<string, JsonValue>("ctlSummary", txtSubject.ClientID),
				new KeyValuePair<string, JsonValue>("editableDivId", contentEditableDiv.ID),
                new KeyValuePair<string, JsonValue>("ctlCategory", TreeViewTextBoxLinkCategory.ClientID),
                new KeyValuePair<string, JsonValue>("ctlUser", tblUser.ClientControlID),
                new KeyValuePair<string, JsonValue>("ctlAsset", tblAsset.ClientID),
                new KeyValuePair<string, JsonValue>("ctlService", tblService.ClientID),
                new KeyValuePair<string, JsonValue>("ctlUrgency", drdUrgency.ClientID),
                new KeyValuePair<string, JsonValue>("ctlImpact", drdImpact.ClientID),
                new KeyValuePair<string, JsonValue>("ctlQuickCall", tblQuickCall.ClientControlID),
                new KeyValuePair<string, JsonValue>("ctlSubject", txtSubject.ClientID),
                new KeyValuePair<string, JsonValue>("ctlAssetID", tblAsset.ClientControlID),
                new KeyValuePair<string, JsonValue>("ctlAllAssetID", chkAllAssets.ClientID),
                new KeyValuePair<string, JsonValue>("defaultCategoryId", defaultCategoryId),
                new KeyValuePair<string, JsonValue>("affectedUsersID", SPSAffectedUser.ClientID),
                new KeyValuePair<string, JsonValue>("defaultCategoryName", IsNew ? GetIncidentCategoryName(defaultCategoryId) : string.Empty),
                new KeyValuePair<string, JsonValue>("isHtmlMode", enableHtmlMode),
                new KeyValuePair<string, JsonValue>("expressions", _expressions.CreateFrom()));

			// The JSON is emitted as a global formData variable, which the startup script
			// registered in Render also reads.
			PageHelper.RegisterClientScriptBlock(this.Page, "RegisterClientVariables", "var formData = " + formData + ";");
		}

		protected override void OnUnload(EventArgs e)
		{
			// The object-writer session is released at the end of every request in which it is
			// still valid.
			this.ReleaseSession();

			base.OnUnload(e);
		}

		/// <summary>
		/// Example: with ExcludeUsersWhereStatusIn set to a list L, ReportingUserWhere holds only
		/// the State NOT IN (L) filter. AffectedUsersWhere holds that filter as well, but it starts
		/// with ID &lt;&gt; '{user}', so the reporting user is left out of the affected-user
		/// choices.
		/// </summary>
		private static TextBoxLinkExpressions GetExpressions()
		{
			var hardwareExpressionWhere = RemoveMultiSpaces(WorkplaceHelper.GetBasicHardwareWhereExpression());

			var reportingUserExpressions = new List<string>();
			var affectedUsers = new List<string> { "ID <> '{user}'" }; // Get base expressions
			var assetExpressions = new List<string> { hardwareExpressionWhere }; // Get base expressions
			var allAssetExpressions = new List<string> { hardwareExpressionWhere }; // Get base expressions

			ServiceDeskConfigurationAttributes configuration = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
			// The configured status list is inserted verbatim inside the NOT IN parentheses. An
			// empty setting adds no filter.
			if (!string.IsNullOrEmpty(configuration.ExcludeUsersWhereStatusIn))
			{
				var exclusionExpression = string.Format("T(SPSCommonClassBase).=State NOT IN ({0})", configuration.ExcludeUsersWhereStatusIn);
				reportingUserExpressions.Add(exclusionExpression);
				affectedUsers.Add(exclusionExpression);
			}

			// Computer exclusions go into both asset lists, so choosing all assets still hides the
			// excluded statuses.
			if (!string.IsNullOrEmpty(configuration.ExcludeComputersWhereStatusIn))
			{
				var exclusionExpression = string.Format("T(SPSCommonClassBase).=State NOT IN ({0})", configuration.ExcludeComputersWhereStatusIn);
				assetExpressions.Add(exclusionExpression);
				allAssetExpressions.Add(exclusionExpression);
			}

			// Ties an asset to the people on the ticket: its assigned user, or for computers the
			// owner of an assigned account, must be the reporting user or one of the affected
			// users.
			var userAssociation = "AssignedUser.ID IN ('{user}', {affectedUsers})";
			var computerAssociation = "T(SPSComputerClassBase).AssignedAccounts.Owner.ID IN ('{user}', {affectedUsers})";
			var combinedAssetArssociation = string.Format("({0}" + "OR ".ToString() +
			                                              "{1})", userAssociation, computerAssociation);

			// Only AssetWhere gets this ownership condition. Checking chkAllAssets therefore drops
			// the ownership limit and keeps just the hardware and status filters.
			assetExpressions.Add(combinedAssetArssociation);

			return new TextBoxLinkExpressions
			{
				ReportingUserWhere = reportingUserExpressions.ToArray(),
				AffectedUsersWhere = affectedUsers.ToArray(),
				AssetWhere = assetExpressions.ToArray(),
				AllAssetWhere = allAssetExpressions.ToArray(),
			};
		}

		private void InitTextBoxLinks()
	    {
	        Guid currentUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
			Guid affectedUserGuid = tblUser.ReferencedFragmentID; // Get the user of the issue
			// Comes from the SPS object's relation in bound mode, otherwise from the control's
			// temporary relations (see GetMultiTextBoxLinkIDs).
			Guid[] affectedUsers = GetMultiTextBoxLinkIDs(SPSAffectedUser);


			tblQuickCall.WhereClause = ActivityHelper.GetUserQuickCallsAudienceWhereExpression(currentUserID);
			tblUser.WhereClause = JoinWhereExpression(_expressions.ReportingUserWhere);
			// Only {user} is filled here, because the affected-user templates have no
			// {affectedUsers} placeholder.
			SPSAffectedUser.WhereClause = ReplaceUserIDs(JoinWhereExpression(_expressions.AffectedUsersWhere), affectedUserGuid);

			var assetWhereJoined = JoinWhereExpression(chkAllAssets.Checked
				? _expressions.AllAssetWhere
				: _expressions.AssetWhere);

			// With no affected users, the IN list gets Guid.Empty as its only extra entry, so the
			// list stays well formed.
			tblAsset.WhereClause = ReplaceUserIDs(assetWhereJoined, affectedUserGuid, affectedUsers);
            
			// Uses the same method the browser calls through Ajax. The IDs are passed as D-format
			// strings, which it parses back.
			tblService.WhereClause = GetServicesWhereExpression(
				affectedUserGuid.ToString("D"),
				Array.ConvertAll(affectedUsers, id => id.ToString("D"))
				);
	    }

		/// <summary>
		/// With a default category configured, the tree is cut down to that category's subtree,
		/// with the category as a frozen root. NodeFilterExpression keeps the descendants,
		/// ParentNameExpression gives the root a NULL parent, and RecursiveWhereExpression leaves a
		/// literal {0} for the control (the doubled braces survive Format) while excluding the
		/// root's own parent.
		/// </summary>
		private void InitCategory()
		{	  
		    Guid incidentCategoryId = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryIncidents;

			if (incidentCategoryId != Guid.Empty)
			{
				// A missing or unparsable Parent value becomes Guid.Empty.
				Guid parentID = ConvertHelper.ParseGuid(ClassReader.GetValue("SPSScCategoryClassBase", incidentCategoryId, "Parent"), Guid.Empty);

				TreeViewTextBoxLinkCategory.RecursiveWhereExpression = string.Format("Recursive(Children).ID='{{0}}' AND ID <> '{0}'", parentID);
				TreeViewTextBoxLinkCategory.ParentNameExpression = string.Format("(CASE WHEN ID = '{0}' THEN NULL ELSE Parent END)", incidentCategoryId);
				TreeViewTextBoxLinkCategory.NodeFilterExpression = string.Format("Recursive(Parent).ID='{0}'", incidentCategoryId);
				TreeViewTextBoxLinkCategory.FreezeRootNode = true;
			}
			else
			{
				// Without a default category, the full tree is built from each node's plain
				// Parent.
				TreeViewTextBoxLinkCategory.ParentNameExpression = "Parent";
			}
		}

		/// <summary>
		/// Runs only on a first request. IncidentID is still empty here unless the hosting page set
		/// it. If so, the incident counts as existing; otherwise a parseable IncidentID in the
		/// query string means an existing incident, and anything else starts a new one with a fresh
		/// GUID.
		/// </summary>
		private void InitControls()
		{
			PickupHelper.FillDropDownListFromPickupClass(drdImpact, "SVMActivityPickupImpact");
			drdImpact.SelectedValue = "2";

			PickupHelper.FillDropDownListFromPickupClass(drdUrgency, "SVMActivityPickupUrgency");
			drdUrgency.SelectedValue = "1";

			IsNew = false;
			if (IncidentID == Guid.Empty)
			{
				Guid incidentId = ConvertHelper.ParseGuid(Request.QueryString["IncidentID"], Guid.Empty);

				if (incidentId == Guid.Empty)
				{
					IsNew = true;
					incidentId = Guid.NewGuid();
				}
				else
				{
					IsNew = false;
				}

				IncidentID = incidentId;

				// The attachment type is set only when this control chose the incident ID itself.
				attachmentsList.ObjectTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSActivityTypeIncident");
			}
			else
			{
				IsNew = false;
			}
		}

		private void PrefillForm()
		{
			// An AssetFragmentID in the request takes priority; otherwise the interactive user's
			// default computer is used.
			Guid assetFragmentID = ConvertHelper.ParseGuid(Request["AssetFragmentID"], Guid.Empty);
			tblAsset.ReferencedFragmentID = assetFragmentID != Guid.Empty
			    ? assetFragmentID
			    : SupportHelper.GetInteractiveUserDefaultComputer();

			tblUser.ReferencedFragmentID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

			TreeViewTextBoxLinkCategory.SpsFragmentID = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryIncidents;
			// A missing or invalid ServiceID leaves the service empty.
			tblService.ReferencedFragmentID = ConvertHelper.ParseGuid(Request["ServiceID"], Guid.Empty);
		}

		/// <summary>
		/// For new incidents only, a script registered after rendering runs
		/// CategoryReferenceChanged on the prefilled default category and then clears its
		/// autoFillValue.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			if (IsNew)
			{
				Page.ClientScript.RegisterStartupScript(GetType(), "InitCategory",
					"var mainControl = document.getElementById(formData.ctlCategory); CategoryReferenceChanged(mainControl); mainControl.autoFillValue=null;", true);
			}
		}

		private static string GetIncidentCategoryName(Guid incidentCategoryId)
		{
			return incidentCategoryId == Guid.Empty
				? string.Empty
				: (string)ClassReader.GetValue("SPSScCategoryClassBase", incidentCategoryId, "Name");
		}

		/// <summary>
		/// The flag is 1 for new and 0 for existing. OnInit reads the value back on the next
		/// postback.
		/// </summary>
		private void RegisterHiddenFields()
		{
			Page.ClientScript.RegisterHiddenField("IncidentAttrs", string.Format("{0};{1}", IsNew ? 1 : 0, IncidentID));
		}

		/// <summary>
		/// The session object gets its own sequential ObjectID, separate from IncidentID. A
		/// security exception during creation is only traced, and the session is then opened with
		/// whatever _spsObject holds. The session ID goes into view state through ObjectSessionID
		/// before RegisterObject uses it.
		/// </summary>
		private void CreateNewObject()
		{
			this.ObjectID = SequentialGuid.NewSqlGuid();
			this.ObjectTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSActivityTypeIncident");
			try
			{
				this.SpsObject = ObjectRequest.CreateObject(this.ObjectTypeID, this.ObjectID);
			}
			catch (SPSSecurityException ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
			this.ObjectSessionID = ObjectWriter.Instance.OpenSession(this._spsObject);

			this.RegisterObject();
		}

		/// <summary>
		/// Existing incidents become read-only except for the description editor, which this method
		/// leaves alone and which is the only field Update writes. The reporting user box is set
		/// read-only in every case. The service rows appear only when the certificate check passes.
		/// </summary>
		protected void SetControlsStyle()
		{
			bool isNew = IsNew;

			txtSubject.ReadOnly = isNew == false;
			drdImpact.Enabled = isNew;
			drdUrgency.Enabled = isNew;

			tblQuickCall.ReadOnly = isNew == false;
			TreeViewTextBoxLinkCategory.ReadOnly = isNew == false;
			tblAsset.ReadOnly = isNew == false;

			chkAllAssets.Visible = isNew;

			tblUser.ReadOnly = true;
			tblService.ReadOnly = isNew == false;

			ServiceRow.Visible = Components.CertificateValidator.IsSvcCertificateValid();
			ServiceLabelRow.Visible = Components.CertificateValidator.IsSvcCertificateValid();
		}


		private void btnSubmit_Click(object sender, EventArgs e)
		{
			this.Submit();
		}

		/// <summary>
		/// For a new incident, OnDataSubmitting sees the IncidentInfo before validation. A failed
		/// validation leaves IsNew set and registers no success script. After creation, IsNew is
		/// cleared, so prerender locks the form and marks the hidden field as existing.
		/// </summary>
		protected virtual void Submit()
		{
			bool success = false;

			if (IsNew)
			{
                var incidentInfo = this.GetIncidentInfo();
                this.OnDataSubmitting(incidentInfo);
                if (this.SubmitDataValidate(incidentInfo))
				{
				    Guid incidentId = ConvertHelper.ParseGuid(IncidentID, Guid.Empty);

                    SVMServiceContainer.GetIncidentService().CreateIncidentFromSSP(incidentInfo);

					// Attachments already uploaded under IncidentID are journaled now that the
					// incident exists.
					this.CreateJournalEntries(incidentId , SVMConst.IncidentTypeId);

                    this.OnDataSubmitted(incidentInfo);

				    IsNew = false;
				    success = true;
				}
			}
			else
			{
				success = Update();
			}

			if (success)
			{
				string title = SupportHelper.GetIncidentTitleAsTicketNumberSubject(IncidentID);
				string location = SupportHelper.GetIncidentDetailsURL(this.Page, IncidentID, this.TabulatorId, null);

				// The title is escaped on the server with JScript escape and decoded in the
				// browser with unescape, so quotes in it cannot end the string literal. The
				// doubled braces keep the function body literal through string.Format.
				string clientScriptFormatter = @"talnerex.DOM.onReady(function(){{ShowSubmitSuccessOnDocumentReady(unescape('{0}'), '{1}');}});";

				string clientScript = string.Format(clientScriptFormatter,
					Microsoft.JScript.GlobalObject.escape(title),
					location);

				PageHelper.RegisterStartupJS(this.Page, "ShowSubmitSuccessOnDocumentReady", clientScript);
			}
		}

		/// <summary>
		/// Both checks matter: a session that was never opened has an empty ID, and an opened one
		/// may no longer be valid.
		/// </summary>
		protected virtual void ReleaseSession()
		{
			if (this.ObjectSessionID != Guid.Empty)
			{
				if (ObjectWriter.Instance.IsObjectSessionValid(this.ObjectSessionID))
				{
					ObjectWriter.Instance.ReleaseSession(this.ObjectSessionID);
				}
			}
		}

		/// <summary>
		/// Lists the ticket's attachment folder and adds one AttachmentCreated journal entry per
		/// item, authored by the current user, with the item as the attachments parameter. For
		/// example, three uploaded files give three entries. Nothing happens if either ID is empty.
		/// </summary>
		private void CreateJournalEntries(Guid ticketId, Guid ticketTypeId)
		{
		 
            if (ticketId != Guid.Empty && ticketTypeId != Guid.Empty)
		    {
		        var folderNameOfAttachments = AttachmentList.GetFolderForSpsObject(ticketTypeId, ticketId);
		        var items = attachmentsList.GetItems(folderNameOfAttachments);
		        foreach (var item in items)
		        {
		            var journalEntry = new JournalEntry(ticketId, ticketTypeId,
		                (int) ActivitiJournalType.AttachmentCreated)
		            {
		                Creator = SessionHelper.CurrentUserID
		            };

		            journalEntry.Parameters.AddStringParameter("attachments", item);
		            JournalManager.AddJournalEntry(journalEntry);
		        }
		    }
		}

		/// <summary>
		/// Loads the stored incident and replaces only DescriptionHTML with the editor content. It
		/// writes the change only if validation passes after the OnDataSubmitting hook; otherwise
		/// it returns false, and Submit shows no success message.
		/// </summary>
		protected virtual bool Update()
		{
			bool result = false;

			SPSObject spsIssue = ObjectRequest.GetSPSObject(SVMConst.IncidentTypeId, this.IncidentID);
			spsIssue["SPSActivityClassBase"]["DescriptionHTML"] = contentEditableDiv.Html;

            this.OnDataSubmitting(spsIssue);

            if (this.SubmitDataValidate(spsIssue))
            {
                spsIssue.Update();

                this.OnDataSubmitted(spsIssue);
                result = true;
            }

            return result;
		}

		/// <summary>
		/// The contract object comes from CreateCustomDataContractObject and is then filled from
		/// the controls.
		/// </summary>
		protected virtual IncidentInfo GetIncidentInfo()
		{
            IncidentInfo item = this.CreateCustomDataContractObject<IncidentInfo>();

			FillIncidentInfo(item);

			return item;
		}

		protected void FillIncidentInfo(IncidentInfo info)
		{
			Guid userID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

			info.Subject = txtSubject.Text;
			info.ObjectID = this.IncidentID;
			// The description is stored twice: as plain text converted from the editor HTML, and
			// as the HTML itself.
			info.Description = HtmlConverter.ConvertHtmlToPlainText(this.contentEditableDiv.Html);
			info.DescriptionHTML = this.contentEditableDiv.Html;
			info.Category = TreeViewTextBoxLinkCategory.SpsFragmentID;
			info.Template = tblQuickCall.ReferencedFragmentID;
			info.Asset = tblAsset.ReferencedFragmentID;
			info.User = tblUser.ReferencedFragmentID;
			if (userID != tblUser.ReferencedFragmentID)
			{
				info.RelatedUsers = new[] { userID };
			}
			// An unparsable selection keeps whatever Impact or Urgency value the contract object
			// already had.
			info.Impact = ConvertHelper.ParseInt(drdImpact.SelectedValue, info.Impact);
			info.Urgency = ConvertHelper.ParseInt(drdUrgency.SelectedValue, info.Urgency);
			info.Service = tblService.ReferencedFragmentID;
			info.ActivityAction = ActivityAction.Create;
			info.NewInformationReceived = true;
			// In bound mode these are the object IDs of the selected items; otherwise they are the
			// control's newly added temporary relations.
			info.RelatedUsers = SPSAffectedUser.IsNonBoundMode == false
				? SPSAffectedUser.SelectedObjects.Select((MultiLinkItem s) => s.ObjectId).ToArray()
				: SPSAffectedUser.TemporaryRelationObjects.New;

			// Follows the schema default for the attribute. It falls back to Immediately when the
			// default is null, fails to parse, or parses to an undefined value, for example a
			// numeric string outside the enum, since Enum.TryParse accepts numbers.
			object defaultValueNotificationMode = SPSDataEngineSchemaReader.ClassGetReaderAttribute("SPSActivityClassBase", "NotificationMode").DefaultValue;
			ActivityNotificationMode notificationMode;
			if (defaultValueNotificationMode == null || !Enum.TryParse(defaultValueNotificationMode.ToString(), out notificationMode)
				|| !Enum.IsDefined(typeof(ActivityNotificationMode), notificationMode))
			{
				notificationMode = ActivityNotificationMode.Immediately;
			}
			info.NotificationMode = notificationMode;
		}

		/// <summary>
		/// These columns are read by BindData(DataTable), and the QuickCall and Asset aliases match
		/// the names it reads.
		/// </summary>
		protected override string GetAdditionalColumns()
		{
			return @"Subject, Category, DescriptionHTML, Impact, Urgency, Initiator, Service, 
				T(SPSActivityClassIncident).QuickCall As QuickCall, 
				T(SPSActivityClassIncident).Asset AS Asset";
		}

		/// <summary>
		/// Adds a filter on the current IncidentID to the basic incident filter.
		/// </summary>
		protected override string GetWhereExpression()
		{
			return SupportHelper.GetIncidentBasicWhereExpression() + string.Format(" AND UsedInTypeSPSActivityTypeIncident = '{0}'", IncidentID);
		}

		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			selectParams.ColumnSelectionOption = ColumnSelectOption.AllSelected;

			base.InitSelectParams(selectParams);
		}

		/// <summary>
		/// A new incident has nothing stored yet, so loading is skipped.
		/// </summary>
		protected override void BindData()
		{
			if (!IsNew)
				base.BindData();
		}

		/// <summary>
		/// Exactly one row fills the controls, and the Guid checks skip DBNull references. Null
		/// data, no rows or several rows switch the form to a new incident with a fresh ID.
		/// </summary>
		protected override void BindData(DataTable data)
		{
			if (data != null && data.Rows.Count == 1)
			{
				DataRow dr = data.Rows[0];

				drdUrgency.SelectedValue = dr["Urgency"].ToString();
				drdImpact.SelectedValue = dr["Impact"].ToString();

				if (dr["QuickCall"] is Guid)
					tblQuickCall.ReferencedFragmentID = (Guid)dr["QuickCall"];

				if (dr["Category"] is Guid)
					TreeViewTextBoxLinkCategory.SpsFragmentID = (Guid)dr["Category"];

				if (dr["Asset"] is Guid)
					tblAsset.ReferencedFragmentID = (Guid)dr["Asset"];

				if (dr["Initiator"] is Guid)
					tblUser.ReferencedFragmentID = (Guid)dr["Initiator"];

				if (dr["Service"] is Guid)
					tblService.ReferencedFragmentID = (Guid)dr["Service"];


				txtSubject.Text = dr["Subject"].ToString();
				contentEditableDiv.Html = dr["DescriptionHTML"].ToString();
			}
			else
			{
				IsNew = true;
				IncidentID = Guid.NewGuid();
			}
		}

		public SPSObject AttachedObject
		{
			get { return SpsObject; }
		}

		public virtual Guid ObjectID
		{
			get { return _objectID; }
			set { _objectID = value; }
		}

		public virtual Guid ObjectTypeID
		{
			get { return _objectTypeID; }
			set { _objectTypeID = value; }
		}

		public virtual bool ReadOnly
		{
			get { return false; }
			set { }
		}

		public virtual SPSObject SpsObject
		{
			get { return _spsObject; }
			set { _spsObject = value; }
		}

		public event DataObjectChangedEventHandler DataObjectChanged;

		public virtual bool CheckSecurity(ISPSAttributeControl control)
		{
			return false;
		}

		public virtual int FragmentIndex
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual string Key
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public virtual void LoadSpsObject()
		{
		}

		public virtual void WriteSpsObject()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#region Implementation of ISessionDataContainer

		/// <summary>
		/// Kept in view state so the session ID survives postbacks. Guid.Empty means no session was
		/// opened.
		/// </summary>
		public Guid ObjectSessionID
		{
			get { return (Guid)(this.ViewState["ObjectWriterSessionID"] ?? Guid.Empty); }
			set { this.ViewState["ObjectWriterSessionID"] = value; }
		}

		/// <summary>
		/// Both session-data accessors delegate to SessionDataContainerHelper, with the current
		/// ObjectSessionID as the scope.
		/// </summary>
		public T GetSessionData<T>(string key)
		{
			return SessionDataContainerHelper.GetSessionData<T>(this.ObjectSessionID, key);
		}

		public T SetSessionData<T>(string key, T sessionData)
		{
			return SessionDataContainerHelper.SetSessionData<T>(this.ObjectSessionID, key, sessionData);
		}

		#endregion

		/// <summary>
		/// Any failure while fetching the session object is traced, and null is returned, leaving
		/// the form without an SPS object.
		/// </summary>
		protected SPSObject LoadSPSObjectFromSession(Guid sessionID)
		{
			SPSObject result = null;

			try
			{
				result = ObjectWriter.Instance.GetSessionObject(sessionID, 10000);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}

			return result;
		}

		/// <summary>
		/// ObjectSessionID must already be set, as CreateNewObject does before calling this.
		/// </summary>
		private void RegisterObject()
		{
			SessionUpdateObjectsManager.Instance.Register(this.GlobalSessionId, this.ObjectSessionID, this.IsUsedInTransaction);
		}

		/// <summary>
		/// In bound mode with a loaded object, the IDs are read from the object's relation named by
		/// the control's class and attribute. Otherwise, including when the session object is
		/// missing, the control's newly added temporary relations are used.
		/// </summary>
		private Guid[] GetMultiTextBoxLinkIDs(SpsMultiTextBoxLink control)
		{
			if (control.IsNonBoundMode == false && this._spsObject != null)
			{
				return this._spsObject.Related[control.SpsClass, control.SpsAttribute].GetRef().Cast<Guid>().ToArray();
			}

			return control.TemporaryRelationObjects.New;
		}

		/// <summary>
		/// Collapses each run of whitespace, line breaks included, to one space and trims both
		/// ends. For example, 'A\n   AND  B ' becomes 'A AND B'.
		/// </summary>
		private static string RemoveMultiSpaces(string str)
		{
			return Regex.Replace(str, @"\s+", " ")
				.Trim();
		}

		/// <summary>
		/// Null gives an empty string, and so does an empty sequence. For example, ['X', 'Y'] gives
		/// 'X AND Y'.
		/// </summary>
		private static string JoinWhereExpression(IEnumerable<string> wheres)
		{
			return wheres == null
				? string.Empty
				: string.Join(" AND ", wheres);
		}

		/// <summary>
		/// Replaces {user} with the reporting user's GUID. When an affected list is given,
		/// {affectedUsers} becomes quoted, comma-separated GUIDs, so IDs A and B give 'A', 'B', and
		/// an empty list becomes one Guid.Empty so the IN list is never empty. Without a list, the
		/// placeholder stays as it is.
		/// </summary>
		private static string ReplaceUserIDs(string str, Guid reportingUser, Guid[] affectedUsers = null)
		{
			var result = str.Replace("{user}", reportingUser.ToString("D"));

			if (affectedUsers != null)
			{
				if (affectedUsers.Length == 0)
				{
					affectedUsers = new[] { Guid.Empty };
				}
				
				result = result.Replace("{affectedUsers}", string.Join(", ", Array.ConvertAll(affectedUsers, id => string.Format("'{0:D}'", id))));
			}

			return result;
		}

		/// <summary>
		/// Builds one services expression for each parseable, non-empty ID among the affected users
		/// and the user. Each is wrapped in parentheses, and they are ORed inside an outer pair, so
		/// two valid IDs give ((E1) OR (E2)). If no ID qualifies, the result is ().
		/// </summary>
		[Ajax.AjaxMethod]
		public static string GetServicesWhereExpression(string userID, string[] affectedUsers)
		{
			var where = affectedUsers.Concat(new[] { userID })
				.Select(strID => new { strID, id = ConvertHelper.ParseGuid(strID, Guid.Empty) })
				.Where(b => b.id != Guid.Empty)
				.Select(b => RemoveMultiSpaces(CatalogExpressions.GetServicesBasicWhereExpression(b.id, Guid.Empty)));

			return "(" + String.Join(" OR ", where.Select(w => String.Format("({0})", w))) + ")";
		}
	}
}
