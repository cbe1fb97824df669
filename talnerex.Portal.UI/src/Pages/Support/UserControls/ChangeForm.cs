/*
 * Drives a change-request form. On the first request the ChangeID query string decides whether the
 * form opens an existing change or starts a new one with a fresh Guid; on postbacks both facts
 * come back from the ChangeAttrs hidden field written during pre-render. Existing changes are
 * loaded through the base data-binding pipeline with the where expression and columns given here,
 * while new ones are prefilled from the configured default change template. Every non-postback
 * load also creates a blank SPS object, opens an object-writer session for it and keeps the
 * session ID in view state; LoadViewState reattaches that object, and unload releases the session
 * whenever it is still valid. Submit creates the change through IChangeService when new, otherwise
 * updates only its description, then registers a success script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web.UI.HtmlControls;
using Ajax;
using Microsoft.JScript;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.ServiceManager.Client;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
	public class ChangeForm : DataBoundUserControl, ISPSBoundControlsContainer, ISessionDataContainer
	{
		protected TextBoxLink tblUser;
		protected TextBoxLink tblAsset;
		protected PortalTextBox txtSubject;		
		private string _defaultChangeTemplateInfoViewStateKey = "DefaultChangeTemplateInfoViewStateKey";
		protected AttachmentsList attachmentsList;
		protected talnerex.Portal.UI.UserControls.UploadAttachment uploadAttachment;
		protected System.Web.UI.HtmlControls.HtmlGenericControl buttonsContainer;
		protected System.Web.UI.HtmlControls.HtmlTable MainTable;
		protected TextBoxLink tblService;
		protected PortalButton btnSubmit;
		protected System.Web.UI.HtmlControls.HtmlTableRow ServiceLabelRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow ServiceRow;
		protected System.Web.UI.HtmlControls.HtmlAnchor UploadAttachmentLink;
		protected ContentEditableDiv contentEditableDiv;
		public SpsMultiTextBoxLink SPSAffectedUser;
		/// <summary>
		/// Not kept in view state; on every postback it is rebuilt in OnInit from the ChangeAttrs
		/// hidden field.
		/// </summary>
		private Guid _changeID;
		private bool _isNew = false;

		/// <summary>
		/// Kept in view state so that FillChangeInfo, on the submit postback, can still copy the
		/// template values that PrefillForm loaded on the first request.
		/// </summary>
		public ChangeInfo DefaultChangeTemplateInfo
		{
			get	
			{ 
				return (ChangeInfo)ViewState[_defaultChangeTemplateInfoViewStateKey]; 
			}
			set 
			{ 
				ViewState[_defaultChangeTemplateInfoViewStateKey] = value; 
			}
		}

		/// <summary>
		/// Returns value of current tabulator
		/// </summary>
		public Guid TabulatorId
		{		
			get
			{
				Guid userControlId = Guid.Empty;
				// Falls back to Guid.Empty when the control is hosted on a page that is not a
				// BasePage.
				BasePage page = Page as BasePage;
				if (page != null)
				{
					userControlId = page.TabulatorId;
				}
				return userControlId;
			}
		}

		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		public Guid ChangeID { 
			get{
				return _changeID;
			}
			set{
				this._changeID = value;
				// Keeps the attachments list on the same ID that Submit later sends as the change
				// Id.
				attachmentsList.ObjectID = value;
			} 
		}		

		public override System.Web.UI.Control ButtonsContainer
		{			
			get
			{
				return buttonsContainer;
			}
		}

		protected override Guid ObjectClassId
		{
			get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"); }
		}

		protected override string GetAdditionalColumns()
		{
			return "Subject, Description, Initiator, Service, '' AS Asset";
		}

		protected override string GetWhereExpression()
		{
			// Narrows the user's basic change filter to the one change named by ChangeID.
			return SupportHelper.GetUserChangeBasicWhereExpression() +
				String.Format(" AND UsedInTypeSVMChangeRequestType = '{0}'", ChangeID );
		}

		protected override void BindData()
		{
			// A new change has nothing stored yet, so the base query is skipped and PrefillForm
			// fills the controls instead.
			if (IsNew) return;
			base.BindData();
		}

		protected override void BindData(DataTable data)
		{
			// Anything but exactly one row, none or several, turns the form into a new-change form
			// with a fresh ID.
			if (data == null || data.Rows.Count != 1)
			{
				IsNew = true;				
				ChangeID = Guid.NewGuid();
			}
			else
			{
				DataRow row = data.Rows[0];
				txtSubject.Text = row["Subject"].ToString();
				tblUser.ReferencedFragmentID = ConvertHelper.ParseGuid(row["Initiator"], Guid.Empty);
				// When reached from BindData(), IsNew is false here, so the asset comes from
				// AssetID in view state; the Asset column is only selected as an empty literal.
				tblAsset.ReferencedFragmentID = !IsNew ? this.AssetID : ConvertHelper.ParseGuid(row["Asset"], Guid.Empty);
				tblService.ReferencedFragmentID = ConvertHelper.ParseGuid(row["Service"], Guid.Empty);				
				contentEditableDiv.Html = row["Description"].ToString();
			}
		}

		public override HtmlTable MainTableControl
		{
			get
			{
				return MainTable;
			}
		}

		public Guid AssetID
		{
			get
			{
				// Reads as Guid.Empty until Submit stores the asset after a successful create.
				if (ViewState["tblAsset"] == null)
				{
					return Guid.Empty;
				}
				else
				{
					return (Guid)ViewState["tblAsset"];
				}
			}
			set { ViewState["tblAsset"] = value; }
		}

		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			selectParams.ColumnSelectionOption = ColumnSelectOption.RequestedOnly;
			base.InitSelectParams(selectParams);
		}

		protected override void OnInit(EventArgs e)
		{
			// ChangeID and IsNew must be settled before base.OnInit runs: the first request
			// derives them from the query string, and postbacks from the hidden field posted back
			// by the previous render.
			if (!IsPostBack)
			{
				InitControls();
			}
			else
			{
				RecoverChangeAttributesFromRequest();
			}
			// The submit button is shown only when a default change template is configured.
			btnSubmit.Visible = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultChangeTemplate != Guid.Empty;
			btnSubmit.Click += btnSubmit_Click;
			base.OnInit(e);
		}
		protected override void OnLoad(EventArgs e)
		{
			if (IsPostBack)
			{
				// A postback whose event argument is CancelChange calls NavigateBack during load,
				// before the button click event is raised.
				if (String.Compare(Request.Form["__EVENTARGUMENT"], "CancelChange") == 0)
				{
					NavigateBack();
				}
			}
			// Only the first request creates the backing object; postbacks reuse it through the
			// session ID restored in LoadViewState.
			if (!IsPostBack)
				CreateNewObject();
			base.OnLoad(e);
		}

		protected override void OnUnload(EventArgs e)
		{
			// Runs at the end of every request, including the first, on which CreateNewObject
			// opened the session.
			ReleaseSession();
			base.OnUnload(e);
		}

		protected virtual void ReleaseSession()
		{
			if (ObjectSessionID != Guid.Empty)
			{
				if (ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID))
				{
					ObjectWriter.Instance.ReleaseSession(ObjectSessionID);
				}
			}			
		}

		private void btnSubmit_Click(object sender, EventArgs e)
		{
			Submit();
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The template prefill happens only on the first render of a new change, so text the
			// user entered is not replaced on postbacks.
			if (IsNew && !IsPostBack)
			{
				PrefillForm();
			}
			if (IsNew && IsPostBack && contentEditableDiv.Html != string.Empty)
			{
                contentEditableDiv.Html = contentEditableDiv.Html;
			} 
			// Must be written on every render because ChangeID and IsNew live outside view state;
			// the next postback reads them back in OnInit.
			RegisterHiddenFields();
			SetControlsStyle();
			UploadAttachmentLink.Attributes["href"] = String.Empty;
			// The upload script is keyed by ChangeID, so a new change can take attachments before
			// it is created.
			UploadAttachmentLink.Attributes["onclick"] = SupportHelper.GetTicketUploadAttachementScript(ChangeID,
				SVMConst.ChangeRequestTypeId, attachmentsList.ID);
			UploadAttachmentLink.InnerText = GetPageString("Attachments.UploadNewLink");
			base.OnPreRender(e);
		}

		private void RecoverChangeAttributesFromRequest()
		{
			string changeAttrs = Request.Form["ChangeAttrs"];
			// Expects the "flag;guid" format from RegisterHiddenFields: "1;" followed by a Guid
			// gives IsNew true, and parsing from index 2 skips the flag and the separator.
			IsNew = changeAttrs[0] == '1';
			ChangeID = ConvertHelper.ParseGuid(changeAttrs.Substring(2));
		}

		protected void SetControlsStyle()
		{
			bool isNew = this.IsNew;
			// After a successful create IsNew turns false, so subject, asset and service lock on
			// that same render; the user field is never editable.
			txtSubject.ReadOnly = !isNew;
			tblAsset.ReadOnly = !isNew;
			tblUser.ReadOnly = true;
			tblService.ReadOnly = !isNew;
			tblService.WhereClause = String.Format("T(SPSCommonClassBase).State <> {0}", 1014);

			// Both service rows appear only when the service certificate check passes.
			bool svcCertValid = CertificateValidator.IsSvcCertificateValid();
			ServiceRow.Visible = svcCertValid;
			ServiceLabelRow.Visible = svcCertValid;
		}

		private void InitControls()
		{
			IsNew = false;
			// A ChangeID already set before OnInit keeps the form in edit mode; otherwise, when
			// the query string yields Guid.Empty, a new change starts with a fresh Guid.
			if (ChangeID == Guid.Empty)
			{
				Guid objectID = ConvertHelper.ParseGuid(Request.QueryString["ChangeID"], Guid.Empty);
				if (objectID == Guid.Empty)
				{
					IsNew = true;
					objectID = Guid.NewGuid();
				}
				else
				{
					IsNew = false;
				}
				ChangeID = objectID;
				// The attachment type is set only on this branch, where the ID came from the query
				// string or was generated.
				attachmentsList.ObjectTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType"); 
			}		
			else
				IsNew = false;
			InitAsset();
			ServiceDeskConfigurationAttributes config = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
			string filter = config.ExcludeUsersWhereStatusIn;
			// Both user pickers hide users whose state is in the configured list; with an empty
			// setting the affected-user filter is cleared, and the initiator filter is left as it
			// was.
			SPSAffectedUser.WhereClause = filter.Length > 0 ? string.Format("T(SPSCommonClassBase).State NOT IN ({0})", filter) : string.Empty;
			if (filter.Length > 0)
				tblUser.WhereClause = string.Format("T(SPSCommonClassBase).State not in ({0})", filter);
		}

		private void CreateNewObject()
		{
			//create new object			
			ObjectID = SequentialGuid.NewSqlGuid();
			// The backing object gets its own sequential ID, separate from ChangeID.
			ObjectTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType");
			try
			{
				SpsObject = ObjectRequest.CreateObject(ObjectTypeID, ObjectID);				
			}
			catch (SPSSecurityException ex)
			{
				// A security failure is only traced; SpsObject keeps its previous value, and a
				// writer session is still opened for it.
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
			ObjectSessionID = ObjectWriter.Instance.OpenSession(_spsObject);			
			RegisterObject();
		}	

		protected virtual void Submit()
		{
			// New changes send the full ChangeTicketInfo through Create, while existing ones go
			// through Update, which sends only the description.
			bool requestChangeReloadRequired = false;
			if (IsNew)
			{
				ChangeTicketInfo changeInfo = GetChangeInfo();
				OnDataSubmitting(changeInfo);
				if (SubmitDataValidate(changeInfo))
				{					
					GenericServiceFactory.Execute<IChangeService>(svc => svc.Create(changeInfo));					
					OnDataSubmitted(changeInfo);
					// Clearing IsNew and storing the asset makes the same render show the change
					// read-only, with its asset kept for later binds.
					IsNew = false;
					requestChangeReloadRequired = true;
					AssetID = tblAsset.ReferencedFragmentID;
				}
			}
			else
			{
				requestChangeReloadRequired = Update();
			}
			if (requestChangeReloadRequired)
			{
				string changeSubject = SupportHelper.GetChangeTitleAsTicketNumberSubject(ChangeID);
				string changeDetailsUrl = SupportHelper.GetChangeDetailsURL(Page, ChangeID, TabulatorId, null); 
				// The subject is passed through JScript escape so quotes in it cannot break the
				// single-quoted script literal; the handler runs once the DOM is ready.
				string script = string.Format( "talnerex.DOM.onReady(function(){{ShowSubmitSuccessOnDocumentReady('{0}', '{1}');}});", 
					GlobalObject.escape(changeSubject), changeDetailsUrl );
				PageHelper.RegisterStartupJS( Page, "ShowSubmitSuccessOnDocumentReady", script );
			}
		}

		protected virtual bool Update()
		{
			bool requestChangeReloadRequired = false;
			UpdateChangeInfo updateChangeInfo = new UpdateChangeInfo();
			updateChangeInfo.Id = ChangeID;
			// Description is the only field sent on update, and only here is it passed through
			// PrepareHtmlString.
			updateChangeInfo.Description = PageHelper.PrepareHtmlString(contentEditableDiv.Html);
			OnDataSubmitting(updateChangeInfo);
			if (SubmitDataValidate(updateChangeInfo))
			{				
				GenericServiceFactory.Execute<IChangeService>(svc => svc.Update(updateChangeInfo));				
				OnDataSubmitted(updateChangeInfo);
				requestChangeReloadRequired = true;
			}
			return requestChangeReloadRequired;
		}

		protected virtual ChangeTicketInfo GetChangeInfo()
		{
			ChangeTicketInfo info = new ChangeTicketInfo();
			FillChangeInfo(info);
			return info;
		}

		protected void FillChangeInfo(ChangeTicketInfo info)
		{
			Guid currentUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
			info.Id = ChangeID;
			info.Subject = txtSubject.Text;
			info.Description = contentEditableDiv.Html;
			info.User = tblUser.ReferencedFragmentID;
			info.Service = tblService.ReferencedFragmentID;
			// Related assets and services are set only when one was picked; otherwise the
			// contract's defaults stay.
			if (tblAsset.ReferencedFragmentID != Guid.Empty)
			{
				info.RelatedAssets = new Guid[] {tblAsset.ReferencedFragmentID};
			}
			if (tblService.ReferencedFragmentID != Guid.Empty)
			{
				info.RelatedServices = new Guid[] { tblService.ReferencedFragmentID };
			}
			// Non-bound mode takes the pending new relation objects; otherwise the IDs of the
			// selected objects are sent.
			info.RelatedUsers = SPSAffectedUser.IsNonBoundMode ? SPSAffectedUser.TemporaryRelationObjects.New : SPSAffectedUser.SelectedObjects.Select(s=>s.ObjectId).ToArray();			
			info.EntryBy = 2;
			info.CreateFromSSP = true;
			// Template values are copied only if PrefillForm stored them in view state; the
			// Template ID itself is read from configuration again.
			if (DefaultChangeTemplateInfo != null)
			{
				info.Category = DefaultChangeTemplateInfo.Category;
				info.ResponsibleUser = DefaultChangeTemplateInfo.ResponsibleUser; 
				info.ResponsibleRole = DefaultChangeTemplateInfo.ResponsibleRole;
				info.SLA = DefaultChangeTemplateInfo.SLA;
				info.Impact = DefaultChangeTemplateInfo.Impact;
				info.Urgency = DefaultChangeTemplateInfo.Urgency;
                info.Template = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultChangeTemplate;
               	info.TypeOfChange = DefaultChangeTemplateInfo.TypeOfChange;
			}
			info.NewInformationReceived = true;			
		}

		private ChangeInfo GetDefaultChangeTemplateInfo()
		{
			ChangeInfo info = new ChangeInfo();
			Guid defaultChangeTemplate = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultChangeTemplate;
			// With no configured template, or no matching row, an empty ChangeInfo is returned and
			// PrefillForm fills the subject and description from its unset values.
			if(defaultChangeTemplate != Guid.Empty)
			{
				FragmentRequestBase req = new FragmentRequestBase("SVMChangeTemplateClassBase", ColumnSelectOption.RequestedOnly, @"T(SPSActivityTemplateClassBase).Category as Category, T(SPSActivityTemplateClassBase).Recipient as ResponsibleUser,
						T(SPSActivityTemplateClassBase).RecipientRole as ResponsibleRole, T(SPSActivityTemplateClassBase).SLA as SLA,
						T(SPSActivityTemplateClassBase).Priority as Priority, Impact, Urgency, TypeOfChange,
						T(SPSActivityTemplateClassBase).Summary as Subject, T(SPSActivityTemplateClassBase).DescriptionHTML as DescriptionHTML");
				req.Where = string.Format("ID = '{0}'", defaultChangeTemplate);
				req.Load();
				if(req.DataSet.Tables[0].Rows.Count > 0)
				{
					DataRow row = req.DataSet.Tables[0].Rows[0];
					info.Category = ConvertHelper.ParseGuid(row["Category"], Guid.Empty);
					info.ResponsibleUser = ConvertHelper.ParseGuid(row["ResponsibleUser"], Guid.Empty);
					info.ResponsibleRole = ConvertHelper.ParseGuid(row["ResponsibleRole"], Guid.Empty);
					info.SLA = ConvertHelper.ParseGuid(row["SLA"], Guid.Empty);
					info.Impact = ConvertHelper.ParseInt(row["Impact"], 0);
					info.Urgency = ConvertHelper.ParseInt(row["Urgency"], 0); 					
					info.Template = defaultChangeTemplate;
					info.TypeOfChange = ConvertHelper.ParseInt(row["TypeOfChange"], 20);
					info.Subject = row["Subject"].ToString();
					info.Description = row["DescriptionHTML"].ToString();
				}
			}
			return info;
		}

		private void PrefillForm()
		{
			// Stored before use so that the submit postback sees the same template values.
			DefaultChangeTemplateInfo = GetDefaultChangeTemplateInfo();
			txtSubject.Text = DefaultChangeTemplateInfo.Subject;
			contentEditableDiv.Html = DefaultChangeTemplateInfo.Description;			
			// The current user becomes the initiator, and SetControlsStyle keeps this field
			// read-only.
			tblUser.ReferencedFragmentID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
		}

		protected override void RegisterScripts()
		{
			base.RegisterScripts();
			Ajax.Utility.RegisterTypeForAjax(typeof (ActivityAjaxService), Page);
			PageHelper.RegisterClientScriptInclude(Page, 
				ResolveUrl("~/Portal/Pages/Support/UserControls/ChangeForm.js"));
			List<string> js = new List<string>();
			// Publishes control IDs as global JavaScript variables for ChangeForm.js; ctlSummary
			// and ctlSubject both hold the subject box ID, and editableDivId uses the server ID
			// rather than the ClientID.
			js.Add(String.Format("var ctlSummary='{0}';", txtSubject.ClientID));
			js.Add(String.Format("var editableDivId ='{0}';", contentEditableDiv.ID));
			js.Add(String.Format("var ctlUser='{0}';", tblUser.ClientControlID));
			js.Add(String.Format("var ctlAsset ='{0}';", tblAsset.ClientID));
			js.Add(String.Format("var ctlSubject='{0}';", txtSubject.ClientID));
			js.Add(String.Format("var ctlAssetID ='{0}';", tblAsset.ClientControlID));
			js.Add(String.Format("var sourceScriptId ='{0}';", SPSAffectedUser.ClientID));
			PageHelper.RegisterClientScriptBlock(Page, "RegisterCliendVariables", String.Join(Environment.NewLine, js.ToArray()));
		}

		private void RegisterHiddenFields()
		{
			// Writes "1;guid" for a new change and "0;guid" otherwise, which
			// RecoverChangeAttributesFromRequest parses on the next postback.
			Page.ClientScript.RegisterHiddenField("ChangeAttrs", String.Format("{0};{1}", IsNew ? 1 : 0,
				ChangeID));
		}

		private void InitAsset()
		{
			ServiceDeskConfigurationAttributes config = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
			// "1 = 1" keeps the combined clause valid when no computer states are excluded, giving
			// "(hardware filter AND 1 = 1)".
			string excludeComputersByState = "1 = 1";
			if (config.ExcludeComputersWhereStatusIn.Length > 0)
			{
				excludeComputersByState = String.Format("T(SPSCommonClassBase).State not in ({0})", config.ExcludeComputersWhereStatusIn);
			}
			tblAsset.WhereClause = String.Format("({0} AND {1})", WorkplaceHelper.GetBasicHardwareWhereExpression(),
				excludeComputersByState);
		}

		#region ISPSBoundControlsContainer Members

		public SPSObject AttachedObject
		{
			get { return SpsObject; }
		}

		public event DataObjectChangedEventHandler DataObjectChanged;

		#endregion

		#region ISPSBoundControlsContainer Members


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

		private Guid _objectID;
		public virtual Guid ObjectID
		{
			get{
				return _objectID;
			}
			set{
				_objectID = value;
			}
		}

		public Guid _objectTypeID;
		public virtual Guid ObjectTypeID
		{
			get	{
				return _objectTypeID;
			}
			set{
				_objectTypeID = value;
			}
		}

		public virtual bool ReadOnly
		{
			get	{
				return false;
			}
			set	{
				//nothing to do here
			}
		}

		private SPSObject _spsObject;
		public virtual SPSObject SpsObject
		{
			get	{
				return _spsObject;
			}
			set{
				_spsObject = value;
			}
		}

		public virtual void WriteSpsObject()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region ISessionDataContainer Members

		protected Guid GlobalSessionId;
		protected bool IsUsedInTransaction;

		/// <summary>
		/// Gets or sets the object writer session ID of the single object as read from the session or the view state.
		/// </summary>
		/// <value>The object writer session ID of the single object.</value>
		public Guid ObjectSessionID 
		{
			// A missing entry reads as Guid.Empty, which ReleaseSession treats as no session to
			// release.
			get { return (Guid?)(ViewState["ObjectWriterSessionID1"]) ?? Guid.Empty; }
			set { ViewState["ObjectWriterSessionID1"] = value; }
		}

		/// <summary>
		/// Gets a session data specific for this contained object.
		/// </summary>
		/// <typeparam name="T">The type of the data.</typeparam>
		/// <param name="key">The key of the data.</param>
		/// <returns>The data of the specified type and version as read from the session.</returns>
		public T GetSessionData<T>(string key)
		{
			// Data is scoped by ObjectSessionID; before a session exists, the lookup uses
			// Guid.Empty.
			return SessionDataContainerHelper.GetSessionData<T>(ObjectSessionID, key);
		}

		/// <summary>
		/// Sets a session data specific for this contained object.
		/// </summary>
		/// <typeparam name="T">The type of the data.</typeparam>
		/// <param name="key">The key of the data.</param>
		/// <param name="sessionData">The data.</param>
		/// <returns>The data of the specified type and version as read from the session.</returns>
		public T SetSessionData<T>(string key, T sessionData)
		{
			return SessionDataContainerHelper.SetSessionData<T>(ObjectSessionID, key, sessionData);
		}

		#endregion

		#region Overrides of DataBoundUserControl

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);

			// Runs on postbacks, reattaching the object created on the first request only if its
			// writer session is still valid; otherwise _spsObject stays null.
			if (ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID))
			{
				this._spsObject = LoadSPSObjectFromSession(ObjectSessionID);
			}
		}

		protected SPSObject LoadSPSObjectFromSession(Guid sessionID)
		{
			SPSObject spsObject = null;
			try
			{
				spsObject = ObjectWriter.Instance.GetSessionObject(sessionID, 10000);
			}
			catch(Exception e)
			{
				// Any failure is traced and yields null, so view-state loading does not throw.
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
			return spsObject;
		}

		private void RegisterObject()
		{
			SessionUpdateObjectsManager.Instance.Register(this.GlobalSessionId, this.ObjectSessionID, this.IsUsedInTransaction);
		}

		#endregion
	}
}
