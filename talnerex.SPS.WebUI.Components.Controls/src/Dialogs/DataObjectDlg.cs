/*
 * Drives a web dialog that creates or edits one SPS object across postbacks. The object lives in
 * an ObjectWriter session, and that session's Guid travels in the ViewState and the query string.
 * On a first request, a timed-out session or a refresh, OnLoad reads ObjectTypeID, ObjectSessionID
 * and Action from the request, then creates or loads the object and registers it with
 * SessionUpdateObjectsManager; on other postbacks it restores the action from per-session data.
 * OnOK, OnApply and OnCancel save, mark or cancel the object through SessionUpdateObjectsManager
 * and read the outcome through ParseResult. Custom data, the action and the last control event sit
 * in a store partitioned by ObjectSessionID, which is cleared with the session's attachments when
 * the dialog finishes or ObjectWriter deletes the session.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	using System;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Diagnostics;
    using System.Text;
    using System.Web;

    using Ajax;

    using Valnonex.PerformanceMonitoring.Contracts;
    using Valnonex.PerformanceMonitoring.Server;

    using Valnonex.BizLogic.Common;
    using Valnonex.BizLogic.Common.UserProfile;
    using Valnonex.Contracts.Platform.General;
    using Valnonex.Web.UI.Controls;
    using Valnonex.Web.UI.Controls.Tasks;
    
    using talnerex.SPS.Contracts;
    using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.Schema;
	using talnerex.SPS.DataLayer.Security;
	using talnerex.SPS.BizLayer.Services.Events;
	using talnerex.SPS.BizLayer.Services.ObjectWriter;
	using talnerex.SPS.BizLayer.Objects;
	using talnerex.SPS.Instrumentation;
	using talnerex.SPS.Utility;
    using talnerex.SPS.WebUI.Components.Controls.BoundControls;
    using talnerex.SPS.WebUI.Components.Controls.Dialogs.Currency;
    using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
    using talnerex.SPS.WebUI.Components.Forms.Global;
    using talnerex.SPS.WebUI.Components.Logic;
    using talnerex.SPS.WebUI.Components.Utility.Validation;
	using talnerex.SPS.WebUI.Resources;
	using SessionManager = talnerex.SPS.Utility.SessionManager;

    /// <summary>
	///		Basisklasse für die Ansichtssteuerungen von SPS-Objekten
	/// </summary>
    public abstract class DataObjectDlg : PropDlgBase, ISPSBoundControlsContainer, ICustomDataContainer, ICustomDataContainerAtt, ISessionDataContainer, ICurrencyManager
    {
        /// <summary>
        /// Wenn das Objekt on GetCustomDataByKey nicht exsistiert wird eine Standard CustomDataContainerContainer erstellt
        /// </summary>
        protected virtual CustomDataContainer CustomDataContainer
        {
            // The holder is read from per-session data under the key kept in ViewState. When the
            // holder carries no container, a new container is attached and the holder is written
            // back, so later reads in the same session find that same instance.
            get
            {
                CustomDataContainerHolder customDataContainerHolder = GetSessionData<CustomDataContainerHolder>(this.ObjectWriterCustomDataSessionIDUnique) ?? new CustomDataContainerHolder();

                CustomDataContainer container = customDataContainerHolder.CustomDataContainer;

                if (container == null)
                {
                    customDataContainerHolder.CustomDataContainer = new CustomDataContainer();
                    return SetSessionData(this.ObjectWriterCustomDataSessionIDUnique, customDataContainerHolder).CustomDataContainer;
                }
                
                return container;
            }
            set
            {
                // OnLoad, OnOK and OnCancel assign null here to drop the data collected so far.
                // The getter then builds a fresh container whenever the stored holder carries
                // none.
                SetSessionData(this.ObjectWriterCustomDataSessionIDUnique, new CustomDataContainerHolder(value));
            }
        }

        /// <inheritdoc />
        public ICustomData GetCustomData(string key)
        {
            ICustomData cdata;

            // An absent key yields null rather than an exception; CurrencyCode and OnLoad rely on
            // that null to decide when to create their entries.
            if (CustomDataContainer.TryGetValue(key, out cdata))
            {
                return cdata;
            }

            return null;
        }

        /// <summary>
        /// Key of the custom-data holder inside the per-session store. OnLoad sets it to a new
        /// sequential Guid string on every fresh initialization, so data written under an earlier
        /// load of the same session is not picked up again. ViewState carries it across postbacks.
        /// </summary>
        private string ObjectWriterCustomDataSessionIDUnique
        {
            get { return (string)ViewState["CustomDataSessionIDUnique"]; }
            set { ViewState["CustomDataSessionIDUnique"] = value; }
        }
    
        /// <inheritdoc />
        public ICustomData SetCustomData(string key, ICustomData customData)
        {
            // The indexer adds the key or replaces its value, and the chained assignment returns
            // the stored value to the caller.
            return CustomDataContainer[key] = customData;
        }

        /// <inheritdoc />
        public virtual ICustomData GetCustomDataAtt(string key)
        {
            // Virtual so that derived dialogs can keep attribute-level data apart; by default it
            // shares the normal custom data.
            return this.GetCustomData(key);
        }

        /// <inheritdoc />
        public virtual ICustomData SetCustomDataAtt(string key, ICustomData customData)
        {
            return this.SetCustomData(key, customData);
        }

        public T GetSessionData<T>(string key)
        {
            // Session data is partitioned by ObjectSessionID. While that is Guid.Empty, every read
            // and write goes to the Guid.Empty partition.
            return SessionDataContainerHelper.GetSessionData<T>(ObjectSessionID, key);
        }

        public T SetSessionData<T>(string key, T sessionData)
        {
            return SessionDataContainerHelper.SetSessionData<T>(ObjectSessionID, key, sessionData);
        }

        /// <summary>
        /// PrepareActionQueryString reads Content.CurrentContent so that the transferred page
        /// reopens on the same tab.
        /// </summary>
        public abstract IDialogContentContainerHolder Content { get; set; }

        /// <summary>
        /// Notification event for value change
        /// </summary>
        public event DataObjectChangedEventHandler DataObjectChanged;

        /// <summary>
        /// Shared by all instances; resolves the localized texts looked up by key in this class.
        /// </summary>
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(DataObjectDlg));

        /// <summary>
        /// The object being edited. LoadViewState, CreateNewObject, CreateSessionNewObject,
        /// LoadSpsObject, ReloadSpsObject and LoadSessionSpsObject assign it.
        /// </summary>
        protected SPSObject _spsObject = null;

        /// <summary>
        /// Cache refreshed on every CurrencyCode access; it is not a separate source of truth.
        /// </summary>
        protected ObjectDialogCustomData _customData;

        /// <summary>
        /// Assigned at the end of OnLoad. It is created with the current ObjectSessionID whenever
        /// the custom data holds no entry for it.
        /// </summary>
        protected GlobalObjectDialogCustomData _globalCustomData;

        #region ISPSBoundControlsContainer members

        /// <summary>
        /// Returned by Key. This class never assigns it.
        /// </summary>
        public string BoundControlsContainerKey;

        /// <summary>
        /// Returns the Key on the based object in SessionManager 
        /// </summary>
        /// <seealso cref="talnerex.SPS.WebUI.Components.Controls.BoundControls.ISPSBoundControlsContainer.Key" />
        public string Key
        {
            get { return BoundControlsContainerKey; }
        }

        public int FragmentIndex
        {
            // Always 0 for this container.
            get { return 0; }
        }

        /// <summary>
        /// Returns true when the control must be read-only. A control without a DataObject is
        /// always read-only. Otherwise the result starts from the control's own ReadOnly flag and
        /// becomes true when the rights for its class and attribute lack Read. An empty class or
        /// attribute name gives AccessRights.None, which also forces read-only. Example: ReadOnly
        /// false and rights with Read gives false; the same rights without Read gives true.
        /// </summary>
        public bool CheckSecurity(ISPSAttributeControl control)
        {
            ISPSControl spsControl = control as ISPSControl;
            bool readOnly = spsControl != null && spsControl.ReadOnly;

            if (control.DataObject == null)
            {
                return true;
            }

            // Only the Read bit is tested below; other bits of the rights do not change the
            // result.
            AccessRights rights = !(string.IsNullOrEmpty(control.SpsClass) || string.IsNullOrEmpty(control.SpsAttribute))
                ? control.DataObject.AccessRights[control.SpsClass, control.SpsAttribute]
                : AccessRights.None;

            if ((rights & AccessRights.Read) == 0)
            {
                readOnly = true;
            }

            return readOnly;
        }

        public virtual SPSObject AttachedObject
        {
            // Virtual so derived dialogs can expose a different object to bound controls.
            get { return SpsObject; }
        }

        #endregion

        /// <summary>
        /// The currency code is stored as ObjectDialogCustomData under the
        /// "DataObjectDlgCurrencyManager" custom-data key.
        /// </summary>
        public string CurrencyCode
        {
            get
            {
                // The getter returns an empty string when no entry exists, and also when the entry
                // is of another type, since the as cast then yields null.
                if ((_customData = GetCustomData("DataObjectDlgCurrencyManager") as ObjectDialogCustomData) == null)
                {
                    return string.Empty;
                }

                return _customData.CurrencyCode;
            }
            set
            {
                // The first write creates the entry. Later writes change the stored instance in
                // place, so nothing has to be stored again.
                if ((_customData = GetCustomData("DataObjectDlgCurrencyManager") as ObjectDialogCustomData) == null)
                {
                    _customData = SetCustomData("DataObjectDlgCurrencyManager", new ObjectDialogCustomData(value)) as ObjectDialogCustomData;
                }
                else
                {
                    _customData.CurrencyCode = value;
                }
            }
        }

        public SPSObject SpsObject
        {
            get { return _spsObject; }
        }

        /// <summary>
        /// When true, OnApply transfers to the action page after a successful save, and
        /// ShowConcurrencyForm makes the client retry with ApplyBeforeActionExecute.
        /// </summary>
        private bool _saveBeforeActionExecute = false;
        protected bool SaveBeforeActionExecute
        {
            set { _saveBeforeActionExecute = value; }
            get { return _saveBeforeActionExecute; }
        }

        /// <summary>
        /// Restored from ViewState on CREATE postbacks, taken from the request on MODIFY, or
        /// generated in CreateNewObject.
        /// </summary>
        private Guid _objectID;
        public Guid ObjectID
        {
            get { return _objectID; }
        }

        /// <summary>
        /// Set only from the ObjectTypeID request value in OnLoad; it is not kept in ViewState.
        /// </summary>
        private Guid _objectTypeID;
        public Guid ObjectTypeID
        {
            get { return _objectTypeID; }
        }

        /// <summary>
        /// Set at the end of OnLoad and updated after a successful OK or Apply; OnPreRender stores
        /// it in the per-session data.
        /// </summary>
        private FormAction _action;
        public FormAction Action
        {
            get { return _action; }
        }

        /// <summary>
        /// This class only reads it, passing it to SessionUpdateObjectsManager together with
        /// ObjectSessionID and UpdateOrder.
        /// </summary>
        protected Guid GlobalSessionId;

        /// <summary>
        /// Passed unchanged in every ObjectUpdateInfo built here.
        /// </summary>
        protected int UpdateOrder;

        /// <summary>
        /// Holds the IsError flag of the last save result as read by ParseResult. While it is true,
        /// OnOK and ApplyInternal return false and keep the session open.
        /// </summary>
        private bool _currentExecutionResult = false;

        /// <summary>
        /// Taken from the save or cancel result in ParseResult. When true, OnOK and OnCancel hand
        /// over to the base implementation after tearing down the session.
        /// </summary>
        private bool _isMainObject = false;

        /// <summary>
        /// When true, saves and cancels are only marked on SessionUpdateObjectsManager. OnOK and
        /// OnCancel then return true early without closing the session.
        /// </summary>
        protected bool IsUsedInTransaction;

        /// <summary>
        /// Reset by each OK, Apply, Cancel or profile save, and reported to DataObjectChanged
        /// listeners.
        /// </summary>
        protected UpdateDataResult updateDataResult = UpdateDataResult.NoUpdateProcessed;

        public UpdateDataResult UpdateDataResult
        {
            get { return updateDataResult; }
        }

        // Manager für den gemeinsame Sitzungsschlüssel der SPSObjekte
        // => ID der Objektsitzung wird durch den ObjectWriter erzeugt
        public Guid ObjectSessionID
        {
            // Throughout this class, Guid.Empty means that no ObjectWriter session is attached.
            get { return ViewState["ObjectWriterSessionID"] != null ? (Guid)ViewState["ObjectWriterSessionID"] : Guid.Empty; }
            set { ViewState["ObjectWriterSessionID"] = value; }
        }

        /// <summary>
        /// Set in OnLoad when a session ID is present but ObjectWriter no longer reports it valid.
        /// </summary>
        private bool _isSessionTimeout = false;

        public bool IsSessionTimeout
        {
            get { return this._isSessionTimeout; }
        }

        /// <summary>
        /// OnApply passes this to TaskExecutionManager.LoadTaskInfo, and ShowConcurrencyForm embeds
        /// it in the client script.
        /// </summary>
        private string _actionInfo;

        protected string ActionInfo
        {
            get { return _actionInfo; }
            set { _actionInfo = value; }
        }

        /// <summary>
        /// When true, LoadSpsObject performs its load inside an archive schema scope.
        /// </summary>
        protected bool UseArchiveSchema { get; set; }

        #region Konstruktor + Ereignisbehandlung

        /// <summary>
        /// Runs once before the type is first used. The subscription stays for the life of the
        /// application domain, so data of any session ObjectWriter deletes is cleared even when no
        /// dialog instance is alive.
        /// </summary>
        static DataObjectDlg()
        {
            ObjectWriter.Instance.OnDeleted += new SessionObjectDeletedEventHandler(DataObjectDlg_SessionObjectDeleted);
        }

        static void DataObjectDlg_SessionObjectDeleted(object sender, Guid sessionId)
        {
            ClearSessionData(sessionId);
        }

        #endregion

        #region Sessionmanagement

        /// <summary>
        /// Lädt das bearbeitete SPSObject aus der Objektsitzung falls vorhanden
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadViewState(object savedState)
        {
            // Must run first, because ObjectSessionID is read from the ViewState restored here.
            base.LoadViewState(savedState);

            // Bearbeitetes SPS-Objekt aus der Sitzung laden 
            if (ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID))
            {
                // Only a session that ObjectWriter still reports valid is loaded; after a timeout
                // _spsObject stays null here and is set again in OnLoad.
                _spsObject = LoadSPSObjectFromSession(ObjectSessionID); 
            }
        }
        
        protected SPSObject LoadSPSObjectFromSession(Guid sessionID)
        {
            SPSObject sessionObject = null;

            try
            {
                // Exceptions from the lookup are only traced. A failing lookup and a missing
                // object therefore both reach the timeout branch below.
                sessionObject = ObjectWriter.Instance.GetSessionObject(sessionID, 10000);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.RetrievingSession.Message") + ex, "CONSOLE");
            }

            // The method returns null when nothing was retrieved.
            if (sessionObject == null)
            {
                //Die Session ist abgelaufen => Auslöseurlsache: nach langem Timeout und Rücknavigation
                System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.sessionTimeOut.Message"), "CONSOLE");
                TransferError(_resource.GetTypeString("Error.TimeOut.Title"), "Console", _resource.GetTypeString("Error.TimeOut.Message"), new Exception(GRM.GetString("ErrorMessage67")));
            }

            return sessionObject;
        }

        /// <summary>
        /// Runs at the end of every request through OnUnload. It releases the session but does not
        /// close it; CloseSession is called only when the dialog finishes. An ID that is no longer
        /// valid is logged as a warning instead of raising an error.
        /// </summary>
        protected virtual void ReleaseSession()
        {
            if (ObjectSessionID != Guid.Empty)
            {
                if (ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID))
                {
                    ObjectWriter.Instance.ReleaseSession(ObjectSessionID);
                }
                else
                {
                    LoggerManager.GetLogger().WarnFormat("Can't release session.Invalid SessionId {0} ", ObjectSessionID);
                }
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            ReleaseSession();
            base.OnUnload(e);
        }

        /// <summary>
        /// Sitzungsverbindung (ObjectID und SPSObject) initialisieren.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Laufzeitobjektreferenz aus der Sitzung holen
            FormAction newAction = FormAction.Create;
          
            // A malformed Guid in either request value throws, and so does an unknown action. The
            // catch below handles all three cases.
            try
            {
                string strID = Request["ObjectTypeID"];
                if (strID != null && strID.Length != 0)
                    _objectTypeID = new Guid(strID);

                strID = Request["ObjectSessionID"];
                if (strID != null && strID.Length != 0)
                    ObjectSessionID = new Guid(strID);
            
                string action = Request["Action"];		// Erforderlicher Parameter: CREATE/MODIFY
                // A missing action means CREATE. The comparison is case-insensitive, e.g. "modify"
                // becomes "MODIFY".
                action = (string.IsNullOrEmpty(action)) ? "CREATE" : action.ToUpper();
                switch(action)
                {
                    case "CREATE":
                        newAction = FormAction.Create;

                        // ObjectID aus ViewState laden, bei MODIFY darf nichts gemacht werden
                        object id = ViewState["ObjectID"];
                        // On CREATE postbacks the ID generated on the first request comes back
                        // from ViewState, where OnPreRender stored it.
                        if (id != null)
                            _objectID = (Guid)id;
                        break;
                    case "MODIFY":
                        newAction = FormAction.Modify;
                        // MODIFY needs an ObjectID in the request; without one, the Guid
                        // constructor throws, which lands in the catch below.
                        _objectID = new Guid(Request["ObjectID"]);
                        break;
                    default:
                        throw new Exception(GRM.GetString("ErrorMessage17"));
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.ToString());
                // Normal requests transfer to an error page, while callbacks rethrow so that the
                // callback caller receives the exception.
                if (!this.Page.IsCallback)
                TransferError("Error.Title.InvalidPageRequest", "Error.Source.UI", "Error.Message.BadUrl", exp);
                else
                throw;
            }

            // Example: ObjectSessionID arrives in the request or ViewState as a non-empty Guid
            // that ObjectWriter has already dropped; then the flag is true.
            _isSessionTimeout = ObjectSessionID != Guid.Empty && !ObjectWriter.Instance.IsObjectSessionValid(ObjectSessionID);

            // Full initialization runs on a first request, on any request after a session timeout,
            // and whenever the pending event is RefreshFired. An ordinary postback or callback
            // with a valid session takes the else branch and only restores the action.
            if (!((this.IsPostBack || this.IsCallback) && !_isSessionTimeout) || PendingControlEvent.FireEvent == ControlEvent.RefreshFired)
            {
                if (_isSessionTimeout)
                {
                    // The expired session's data is dropped and its ID reset, so that the branches
                    // below open a new session.
                    ClearSessionData(ObjectSessionID);
                    ObjectSessionID = Guid.Empty;
                }

                // A new key per initialization keeps custom data from a previous load of this
                // session out of reach.
                ObjectWriterCustomDataSessionIDUnique = SequentialGuid.NewSqlGuid().ToString();

                if (newAction == FormAction.Modify)
                {
                    try
                    {
                        // An existing session supplies the object already held there; without one,
                        // the object is read from the store and a new session is opened.
                        if (ObjectSessionID != Guid.Empty)
                        {
                            LoadSessionSpsObject();
                        }
                        else
                        {
                            LoadSpsObject();
                        }
                    }
                    catch (SPSObjectLoadException ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                        // Load failures are rethrown even on normal requests; LoadSpsObject raises
                        // this type for a deleted object.
                        throw;
                    }
                    catch (SPSSecurityException ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());

                        // Security failures go to an error page on normal requests and propagate
                        // on callbacks.
                        if (!this.Page.IsCallback)
						TransferError(_resource.GetTypeString("Text290"), _resource.GetTypeString("Text291"), _resource.GetTypeString("Text292"), ex);
                        else
                            throw;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());

                        if (!this.Page.IsCallback)
						TransferError(_resource.GetTypeString("Text293"), _resource.GetTypeString("Text294"), _resource.GetTypeString("Text295"), ex);
                        else
                            throw;
                    }
                }
                else if (newAction == FormAction.Create)
                {
                    // With a session ID in the request, the object already held in that session is
                    // taken as the new object; otherwise a fresh one is created.
                    if (ObjectSessionID != Guid.Empty)
                    {
                        CreateSessionNewObject();
                    }
                    else
                    {
                        CreateNewObject();
                    }

                    // The OnCreate event is sent only when such an event is defined, and carries
                    // the IDs and the new object.
                    if (EventService.Instance.EventDefinitions.Contains(GenericObjectEvents.OnCreate))
                    {
                        EventObject e_eo = (EventObject)EventService.Instance.EventDefinitions[GenericObjectEvents.OnCreate].CreateInstance();
                        e_eo.ObjectID = ObjectID;
                        e_eo.ObjectTypeID = ObjectTypeID;
                        e_eo.SpsObject = _spsObject;
                        EventService.Instance.SendEvent(e_eo);
                    }

                    // Runs after the OnCreate listeners, so it overrides any State they set on
                    // types that include SPSCommonClassBase.
                    if (SPSDataEngineSchemaReader.ClassUsedInType(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), ObjectTypeID))
                        _spsObject["SPSCommonClassBase"]["State"] = 0; // Im aktuellen Schema="NEW", in Version 5.x="ACTIVE"
                }

                // Custom data is reset once initialization is done.
                this.CustomDataContainer = null;
            }
            else
            {
                // The action was saved in per-session data by OnPreRender on the previous request.
                newAction = GetSessionData<FormAction>("Action");
            }

            // Reset on every load. ClearAttachments treats None like a cancel for created objects,
            // so attachments of a new object are released unless OK or Apply records ApplyFired
            // first.
            this.SetSessionData("ControlEvent", ControlEvent.None);
            _action = newAction;
            if ((this._globalCustomData = GetCustomData("GlobalDataObjectDlgCustomData") as GlobalObjectDialogCustomData) == null)
            {
                // After a fresh initialization the custom data was just reset, so this entry is
                // recreated with the current session ID.
                this._globalCustomData = SetCustomData("GlobalDataObjectDlgCustomData", new GlobalObjectDialogCustomData(this.ObjectSessionID)) as GlobalObjectDialogCustomData;
            }
        }
    
        /// <summary>
        /// Neues Objekt erzeugen und Sitzung zuweisen
        /// </summary>
        private void CreateNewObject()
        {
            // GUID-Vorbelegung mit Berücksichtigung von Sequentiallen GUID wenn enabled
            _objectID = SequentialGuid.NewSqlGuid();

            // The ID is generated before CreateObject so that the object and the ViewState copy
            // stored in OnPreRender share it.
            try
            {
                _spsObject = ObjectRequest.CreateObject(ObjectTypeID, ObjectID);

                // Vorbelegung dimensionsbehafteter Objekte mit dem Tenant aus der Security-Ausnahmeregel
                if (SPSDataEngineSchemaReader.ClassUsedInType(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), ObjectTypeID))
                {
                    // Only the first allowed dimension set is used as the tenant.
                    PermissionInfo info = PermissionInfo.GetAllowedDimensions(ObjectTypeID);
                    if (info != null && info.AllowedDimensions != null && info.AllowedDimensions.Count > 0)
                    {
                        DimensionSet tenant = info.AllowedDimensions[0];

                        // Each empty dimension falls back to its global ID. Example: OrgUnit set
                        // and Location empty gives OU = that unit and Location = GlobalLocationID.
                        _spsObject["SPSCommonClassBase"]["OU"] = (tenant.OrgUnit == Guid.Empty ? CommonDimensions.GlobalOrgUnitID : tenant.OrgUnit);
                        _spsObject["SPSCommonClassBase"]["Location"] = (tenant.Location == Guid.Empty ? CommonDimensions.GlobalLocationID : tenant.Location);
                        _spsObject["SPSCommonClassBase"]["CostCenter"] = (tenant.CostCenter == Guid.Empty ? CommonDimensions.GlobalCostCenterID : tenant.CostCenter);
                    }
                }
            }
            catch (SPSSecurityException ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());

                if (!this.Page.IsCallback)
				TransferError(_resource.GetTypeString("Text296"), _resource.GetTypeString("Text297"), _resource.GetTypeString("Text298"), ex);
                else
                    throw;
            }

            // The session must be open before RegisterObject, which registers the current
            // ObjectSessionID.
            ObjectSessionID = ObjectWriter.Instance.OpenSession(_spsObject);
            RegisterObject();
        }

        /// <summary>
        /// Neues Objekt aus der Objektsitzung
        /// </summary>
        private void CreateSessionNewObject()
        {
            _spsObject = LoadSPSObjectFromSession(ObjectSessionID);
            // The ID comes from the session object, so it matches whatever the creator of the
            // session assigned.
            _objectID = _spsObject.ObjectID;
            RegisterObject();
        }

    	protected override void OnPreRender(EventArgs e)
		{
		    // Exposes the object and type IDs as client-side globals for scripts on the page.
		    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ObjectIDVariables", "<script>var SpsObjectModifiedID = \"" + this.ObjectID.ToString() + "\";var SpsObjectModifiedTypeID = \"" + this.ObjectTypeID.ToString() + "\";</script>");

            // The four variable names are paired by position with the four localized texts that
            // follow.
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/_Scripts/FieldsLocalization.js", false,
		        new[] 
				{"_resLocalFormOkBtn", "_resLocalFormCancelBtn", "_resLocalFormAttrNotLocal", "_resLocalFormLocInfo"},
                new[] 
				{
					_resource.GetTypeString("OKBtn.Text"), 
					_resource.GetTypeString("CancelBtn.Text"),
					_resource.GetTypeString("AttributeIsNotLocalizable"),
					_resource.GetTypeString("LocalizationInfo.Text")
				}
		    );
		    
		    Ajax.Utility.RegisterTypeForAjax(typeof (AjaxLocalizationService), this.Page);

            base.OnPreRender(e);
			// Stored after base.OnPreRender so that OnLoad can restore the ID on CREATE postbacks.
			ViewState["ObjectID"] = _objectID;

			// Formular-Dialogaktion in der Sitzung speichern (OnLoad kann immer überschrieben werden)
            if (ObjectSessionID != Guid.Empty)
            {
                // OnLoad's postback branch reads this value back; without an open session nothing
                // is stored.
                SetSessionData("Action", _action);
            }

            // For an image upload request, the session is closed, its data cleared and the ID
            // reset, in the same order as in OnOK.
            if (!string.IsNullOrEmpty(Request["iged_uploadid"]) && Request["iged_uploadid"] == "InsertImage")
            {
                this.CustomDataContainer = null;
                // Sitzung der Objektmanipulation freigeben
                ObjectWriter.Instance.CloseSession(ObjectSessionID);

                this.ClearTemporarySessionData();
                ObjectSessionID = Guid.Empty;
            }

            if (_isSessionTimeout)
            {
                // The timeout message is shown once the client page is ready.
                Page.ClientScript.RegisterStartupScript(GetType(), "timeoutRefreshMessage",
                                                        string.Format(
                                                            "$(function(){{MessageBox.ShowDialog('Timeout','{0}','/SPS/Images/Icons/48x48/hourglass.png','{1}','', 'true', 'dialogHeight:100px;dialogWidth:300px;','OK');}});",
                                                            _resource.GetTypeString("TimeoutError.Message.Text"),
                                                            _resource.GetTypeString("TimeoutError.Message.OK")),
                                                        true);
            }
		}

	    /// <summary>
	    /// Aktualisiert das SPSObject mit den Änderungen und schließt die Steuerung
	    /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
	    protected override bool OnOK()
		{
            try
            {
                // WriteSpsObject ends in UpdateSPSObject, where ParseResult throws the exception
                // of a failed save.
                WriteSpsObject();
                // The finally block below still raises DataObjectChanged on this early return and
                // the next one.
                if (IsUsedInTransaction)
                    return (true);

                // A save that reported an error without an exception returns false and keeps the
                // session open.
                if (CurrentExecutionResult)
                    return false;
              
				updateDataResult = UpdateDataResult.Success;
                SetSessionData("ControlEvent", ControlEvent.ApplyFired);
				// After a successful save the dialog switches to Modify, and _action is read back
				// from the session data.
				SetSessionData("Action", FormAction.Modify);
				_action = GetSessionData<FormAction>("Action");
			}
			catch(SPSSecurityException exp)
			{
				System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.SaveObjectFailed.Message") + exp, "CONSOLE");
				updateDataResult = UpdateDataResult.Failed;
                // Security failures show an alert on normal requests and propagate on callbacks.
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(exp);
                else
                    throw;
				return false;
            }
            catch (SPSDataEngineConcurrencyException)
            {
                updateDataResult = UpdateDataResult.NoUpdateProcessed;
                if (!this.Page.IsCallback)
                {
                    // Passing true makes the client retry with OK when the user chooses to save in
                    // the concurrency dialog.
                    ShowConcurrencyForm(true);
                }
                else
                {
                    throw;
                }
                return false;
            }
            catch (Exception exp)
			{	
				System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.SaveObjectFailed.Message") + exp, "CONSOLE");
				updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(exp, exp is DataValidationException);
                else
                    throw;
				return false;
			}
            finally
            {
                // Listeners get the pending event, the object and the final UpdateDataResult,
                // whatever the outcome.
                if (this.DataObjectChanged != null)
                {
                    var dataObjectChangedEventArgs = new DataObjectChangedEventArgs(this.PendingControlEvent.FireEvent, this.SpsObject);
                    dataObjectChangedEventArgs.UpdateResult = this.UpdateDataResult;
                    this.DataObjectChanged.Invoke(this, dataObjectChangedEventArgs);
                }
            }
            this.CustomDataContainer = null;
			// Sitzung der Objektmanipulation freigeben
			ObjectWriter.Instance.CloseSession(ObjectSessionID);

            // Must run before ObjectSessionID is reset, because ClearTemporarySessionData clears
            // the partition of the current ID; afterwards it would hit the Guid.Empty partition.
            this.ClearTemporarySessionData();
			ObjectSessionID = Guid.Empty;

			// Built after the session is closed; it still reads _spsObject and ObjectID.
			ClientSideReturnValue = BuildClientSideReturnValue();

			// Only the main object hands over to base.OnOK; other dialogs report success directly.
			if (_isMainObject)
				return base.OnOK();
			return (true);
		}

        /// <summary>
        /// Verwirft die Änderungen am SPSObject und schließt die Steuerung
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
        protected override bool OnCancel()
        {
            try
            {
                // Bundles the session IDs, update order, pending event and custom data for
                // SessionUpdateObjectsManager.
                var objectInfo = new ObjectUpdateInfo(GlobalSessionId, ObjectSessionID, UpdateOrder, PendingControlEvent, this.CustomDataContainer);

                // Inside a transaction the cancel is only marked and the object is left out;
                // otherwise the object is cancelled directly.
                if (IsUsedInTransaction)
                {
                    objectInfo.PendingControlEvent.SpsObject = null;
                    SessionUpdateObjectsManager.Instance.MarkAsCanceled(objectInfo);
                }
                else
                {
                    objectInfo.PendingControlEvent.SpsObject = SpsObject;
                    SessionUpdateObjectsManager.Instance.Cancel(objectInfo);
                }

                // ParseResult throws for an error that carries an exception, and that exception
                // ends in the catch blocks below.
                if (!IsUsedInTransaction)
                    ParseResult(objectInfo);
                else
                    updateDataResult = UpdateDataResult.MarkedAsCanceled;

                // ClearAttachments reads CancelFired to release the attachments of an object
                // created in this dialog.
                SetSessionData("ControlEvent", ControlEvent.CancelFired);

                // Inside a transaction the session stays open for the outer save.
                if (IsUsedInTransaction)
                    return true;
            }
            catch (SPSSecurityException exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.ToString());
                updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(exp);
                else
                    throw;
                return false;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.ToString());
                updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(exp);
                else
                    throw;
                return false;
            }

            this.CustomDataContainer = null;
            // Sitzung der Objektmanipulation freigeben
            ObjectWriter.Instance.CloseSession(ObjectSessionID);

            // Cleared before ObjectSessionID is reset, for the same reason as in OnOK.
            this.ClearTemporarySessionData();
            ObjectSessionID = Guid.Empty;

            if (_isMainObject)
                return base.OnCancel();
            return true;
        }

        /// <summary>
        /// Clears the data of the current ObjectSessionID, so callers must run it before resetting
        /// that ID.
        /// </summary>
        protected virtual void ClearTemporarySessionData()
        {
            ClearSessionData(ObjectSessionID);
        }

        // Beim Schließen der Seite (Cancel oder OK) werden alle sitzungsbezogenen Informationen bereinigt
        protected static void ClearSessionData(Guid sessionId)
        {
            // Attachments go first, because ClearAttachments reads ControlEvent and Action from
            // the data that Clear then removes.
            ClearAttachments(sessionId);
            SessionDataContainerHelper.Clear(sessionId);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
        protected static void ClearAttachments(Guid sessionID)
        {
            // For a session without cleaners this stores an empty dictionary, which returns at
            // once.
            var collection = GetAttachmentsCleanerCollection(sessionID);

            if (collection == null || collection.Count == 0)
                return;

            ControlEvent controlEvent = SessionDataContainerHelper.GetSessionData<ControlEvent>(sessionID, "ControlEvent");
            FormAction formAction = SessionDataContainerHelper.GetSessionData<FormAction>(sessionID, "Action");

            // Attachments are released only for CREATE dialogs that were cancelled or never saved.
            // Example: a new object saved with OK has ApplyFired and keeps its attachments; an
            // abandoned new object has None and loses them; a MODIFY dialog always keeps them.
            if ((controlEvent == ControlEvent.CancelFired
                || controlEvent == ControlEvent.None)
                && formAction == FormAction.Create)
            {
                foreach (var key in collection.Keys)
                {
                    // Null entries are skipped.
                    if (collection[key] != null)
                    {
                        collection[key].ReleaseAttacments();
                    }
                }
            }
        }

        private static Dictionary<String, AttachmentsCleaner> GetAttachmentsCleanerCollection(Guid sessionID)
        {
            // Creates and stores an empty dictionary when none exists yet, so callers always get a
            // non-null collection.
            return SessionDataContainerHelper.GetSessionData<Dictionary<String, AttachmentsCleaner>>(sessionID, "AttachmentsCleaner") ??
                SessionDataContainerHelper.SetSessionData(sessionID, "AttachmentsCleaner", new Dictionary<String, AttachmentsCleaner>());
        }
	
		/// <summary>
		/// Mit dem Datensatz ins Profil speichern
		/// </summary>
		/// <param name="mainDataObjectId">
		///		Id des Datensatzes, mit dem die Aktion ausgeführt wird
		/// </param>
		/// <param name="key">
		///		Schlüssel, unter dem die CustomAction speichern will. 
		///		Hierüber wird das CustomAction Objekt wieder gefunden.
		///		Die CustomActionId kommt nicht in Frage, da sie für jede Action unterschiedlich ist.
		/// </param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
		protected override bool OnSaveObjectToUserProfile(Guid mainDataObjectId, string key)
		{
		    var result = true;
			// The profile save is validated as though Apply had been fired. The event is reset to
			// None only after validation succeeds and stays ApplyFired on failure.
			PendingControlEvent.FireEvent = ControlEvent.ApplyFired;
            PendingControlEvent.SpsObject = SpsObject;
            var objectInfo = new ObjectUpdateInfo(GlobalSessionId, ObjectSessionID, UpdateOrder,
                PendingControlEvent, this.CustomDataContainer);
            
            try
			{
				// Validate signals an invalid object by throwing, which is handled in the catch
				// below.
				SessionUpdateObjectsManager.Instance.Validate(objectInfo);
				PendingControlEvent.FireEvent = ControlEvent.None;

				var allObjects = new SerializableDictionary<Guid, Guid>();

                // The profile property maps each main record to the session that holds its edited
                // object. Example: {A→S1} and a save for A from session S2 gives {A→S2}; a save
                // for B adds B→S2.
                if (UserProfileManager.Instance.ContainsKey(key))
				{
					allObjects = UserProfileManager.Instance.GetProperty<SerializableDictionary<Guid, Guid>>(key);

					if (allObjects.ContainsKey(mainDataObjectId))
					{
					    allObjects[mainDataObjectId] = ObjectSessionID;
					}
					else
					{
					    allObjects.Add(mainDataObjectId, ObjectSessionID);
					}
				}
				else 
				{
					allObjects.Add(mainDataObjectId, ObjectSessionID);
				}

				UserProfileManager.Instance.SetProperty(key, allObjects);
			}
			catch (Exception ex)
			{
			    result = false;
			    
                // The result is prepared from the exception before the message is shown.
                SessionUpdateObjectsManager.Instance.DoResultPreparation(objectInfo, ex);
                
				// The message is JavaScript-encoded so that quotes in it cannot end the string
				// literal.
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "g_ValidationError", String.Format("var g_ValidationError = '{0}';", HttpUtility.JavaScriptStringEncode(ex.Message)), true);
				System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.SaveObjectFailed.Message") + ex, "CONSOLE");
				updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                RegisterStartupAlert(ex);
			}

            // The client reads 1 for success and 0 for failure.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "g_ValidationResult", 
                String.Format("var g_ValidationResult = '{0}';", result ? "1" : "0"), true);
		    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "g_FiredObjectEvent", 
                String.Format("var g_FiredObjectEvent = '{0}';", DlgState.SavingObjectToUserProfile), true);

			// The base implementation is called whether validation succeeded or not.
			return base.OnSaveObjectToUserProfile(mainDataObjectId, key);
		}

		private void RegisterEnableObjectDetailsContext()
		{
			// Registered through ScriptManager, so it is also emitted in partial-page postbacks;
			// it enables object details once the object exists.
			System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, GetType(), "EnableObjectDetails", "$(function(){Valnonex.ContextAggregator.publish( new Valnonex.ActionPanelContext({enableObjectDetails:true}))});", true);
		}

		/// <summary>
		///		Apply the action.
		/// </summary>
		private bool ApplyInternal()
		{
			try
			{
				// The outcome handling matches OnOK, except that the session stays open and the
				// object is reloaded after success.
				WriteSpsObject();
				
				if (IsUsedInTransaction)
				    return true;

				if (CurrentExecutionResult)
				    return false;

				updateDataResult = UpdateDataResult.Success;
				SetSessionData("ControlEvent", ControlEvent.ApplyFired);
				RegisterEnableObjectDetailsContext();
				SetSessionData("Action", FormAction.Modify);
				_action = GetSessionData<FormAction>("Action");
				// After a successful save, the read-only state is applied to the controls again.
				CheckButtons();
			}
			catch(SPSSecurityException exp)
			{
				System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.SaveObjectFailed.Message") + exp, "CONSOLE");
				updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
				RegisterStartupAlert(exp);
                else
                throw ;
				return false;
			}
            catch (SPSDataEngineConcurrencyException ex)
            {
                updateDataResult = UpdateDataResult.NoUpdateProcessed;
                if (!this.Page.IsCallback)
                {
                    // Passing false makes the client retry with Apply instead of OK.
                    ShowConcurrencyForm(false);
                }
                else
                {
                    throw;
                }
                return false;
            }
            catch (Exception exp)
			{	
				System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error.SaveObjectFailed.Message") + exp, "CONSOLE");
				updateDataResult = UpdateDataResult.Failed;
                
				if (!this.Page.IsCallback)
					RegisterStartupAlert(exp, exp is DataValidationException);
				else
					throw ;

				return false;
			}
			finally
			{
				// Only a successful save reloads the stored object into the session, so listeners
				// below see the saved state. A transaction save leaves MarkedAsSaved and skips the
				// reload.
				if (updateDataResult == UpdateDataResult.Success || updateDataResult == UpdateDataResult.SuccessWithInfo)
				{
					ReloadSpsObject();
				}

				if (DataObjectChanged != null)
				{
				    var dataObjectChangedEventArgs = new DataObjectChangedEventArgs(PendingControlEvent.FireEvent, SpsObject);
                    dataObjectChangedEventArgs.UpdateResult = this.UpdateDataResult;
				    DataObjectChanged(this, dataObjectChangedEventArgs);
				}
			}

			// Calls base.OnApply directly, not this class's OnApply override.
			ClientSideReturnValue = BuildClientSideReturnValue();

			return base.OnApply();
		}

		/// <summary>
		///		Apply the action.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
		protected override bool OnApply()
		{	
			bool currentResult = ApplyInternal();

			RegisterRefreshObjectDetailsContext();
			// Reached only after a successful apply while SaveBeforeActionExecute is set. The
			// response is cleared and the session torn down before the page transfers to itself
			// with the action parameters.
			if (SaveBeforeActionExecute && currentResult)
			{
                Response.Clear();

                ClientTaskInfo taskInfo = TaskExecutionManager.LoadTaskInfo(_actionInfo);

                // Cleared before ObjectSessionID is reset, so the right partition is emptied.
                this.ClearTemporarySessionData();
                // Sitzung der Objektmanipulation freigeben
                if (ObjectSessionID != Guid.Empty)
                {
                    ObjectWriter.Instance.CloseSession(ObjectSessionID);
                    ObjectSessionID = Guid.Empty;
                }
				// Server.Transfer normally ends the current request, so the return below is not
				// reached on this path.
				Server.Transfer(PrepareActionQueryString(taskInfo), false);
			}
			return currentResult;
		}

		private string PrepareActionQueryString(ClientTaskInfo info)
		{
			// Starts from the current query string and overrides five values. Example:
			// Action=CREATE becomes Action=Modify, which OnLoad uppercases to MODIFY, so the
			// transferred page loads the object just saved by its ObjectID.
			NameValueCollection nameValues = HttpUtility.ParseQueryString(Request.QueryString.ToString());
			nameValues.Set("ObjectID", ObjectID.ToString());
			nameValues.Set("ActionId", info.Info.ActionId.ToString());
			nameValues.Set("CurrentTab", this.Content.CurrentContent);
			nameValues.Set("ManagerId", info.ControlId);
            nameValues.Set("Action", Action.ToString());
			return HttpUtility.UrlDecode(Request.Url.AbsolutePath + "?" + nameValues);
		}

		protected override bool OnRefresh()
		{
			// Object details on the client are refreshed before the base refresh runs.
			RegisterRefreshObjectDetailsContext();
			return base.OnRefresh();
		}

		/// <summary />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
		protected virtual string BuildClientSideReturnValue()
		{
			string retVal;
			// NeedResultClass is either a class ID in braces, which the Guid constructor parses,
			// or a class name. When the object has a table for that class, the result is a quoted
			// key made by ReturnPersitenceID; otherwise it is the ObjectID in a one-element array,
			// e.g. ["<guid>"].
			if(Request["NeedResultClass"] != null)
			{
				try
				{
					string typeName = Request["NeedResultClass"];
					string needResultClass;
					if (typeName.StartsWith("{"))
					{
						needResultClass = SPSDataEngineSchemaReader.ClassGetNameFromID(new Guid(typeName));
					}
					else
					{
						needResultClass = typeName;
					}

					if(_spsObject.ObjectDataSet.Tables.Contains(needResultClass))
						retVal = ReturnPersitenceID((Guid)_spsObject[needResultClass]["ID"]);
					else
						retVal = string.Format("[\"{0}\"]", ObjectID);
				}
				catch(Exception exp)
				{
					System.Diagnostics.Trace.WriteLine(exp.ToString());
					// Any failure is traced and rethrown wrapped with a localized message.
					throw new Exception(GRM.GetString("ErrorMessage18"), exp);
				}
			}
			else
			{
				retVal = string.Format("[\"{0}\"]", ObjectID);
			}
			return retVal;
		}

		/// <summary>
		///		Sends an instantiated object to the session manager.
		/// </summary>
		/// <returns></returns>
		protected string ReturnPersitenceID(Guid newTabulatorID)
		{
			// A new sequential Guid keys a Hashtable that maps the given ID to itself in
			// GlobalDataManager. The key is returned in single quotes, e.g. '<guid>'.
			Guid id = SequentialGuid.NewSqlGuid();

			var data = new Hashtable();
			data.Add(newTabulatorID, newTabulatorID);

			SessionManager.GlobalDataManager.SetData(id.ToString(), data);

			return string.Format("'{0}'", id);
		}

        public event DataObjectEventHandler SaveDataObject;

        public event DataObjectEventHandler AfterSaveDataObject;

        protected virtual bool OnSaveDataObject()
        {
            // Handlers share one args instance, so a Cancel set by any handler and not cleared by
            // a later one makes this return false. Without subscribers it returns true.
            if (SaveDataObject != null)
            {
                var e = new DataObjectEventArgs();
            	SaveDataObject( this, e );
                return (!e.Cancel);
            }
            return true;
        }

        protected virtual bool OnAfterSaveDataObject()
        {
            // Same shared-args rule as OnSaveDataObject.
            if (AfterSaveDataObject != null)
            {
                var e = new DataObjectEventArgs();
                AfterSaveDataObject(this, e);
                return (!e.Cancel);
            }
            return true;
        }

		#endregion

		#region Optional interface requirements
	
		/// <summary>
	    /// Lädt das aktuelle SPS-Objekt in die CustomAction
	    /// </summary>
	    public virtual void LoadSpsObject()
		{
            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: LoadSpsObject Start", new TestRunProperty("ObjectTypeID",ObjectTypeID.ToString()), new TestRunProperty("ObjectID", ObjectID.ToString()));

            // Reset object Session
            if (this.ObjectSessionID != Guid.Empty)
            {
                // Any open session is closed first, so that the freshly loaded object gets its own
                // session.
                ObjectWriter.Instance.CloseSession(this.ObjectSessionID);
                this.ObjectSessionID = Guid.Empty;
            }

            SchemaContextScope archive = null;

            // The archive scope covers only the load and is disposed in finally, even when loading
            // throws.
            try
            {
                if (UseArchiveSchema)
                    archive = new SchemaContextScope(ArchiveContext.Archive);

			    // SPSObject mit AccessRights anfordern.
                var fragmentRequest = new ObjectRequest(ObjectTypeID, ObjectID, FragmentSelectOption.CreateObjectMapping);
                fragmentRequest.Load();
                _spsObject = fragmentRequest.SpsObject;
            }
            finally
            {
                if (archive != null)
                    archive.Dispose();
            }

			//Prüfung ob das Objekt vom Type ID gelöscht ist
			if(_spsObject.ID == Guid.Empty)
			{
				// OnLoad rethrows this exception type unchanged.
				throw new SPSObjectLoadException(_resource.GetTypeString("DeletedSPSObject"));
			}

            // Objektsitzung anlegen, über die ObjectSessionID kann zu einem späteren Zeitpunkt eine evtl. geänderte Objektreferenz angefordert werden
            this.ObjectSessionID = ObjectWriter.Instance.OpenSession(this._spsObject);

            // Listeners get the object first, then the security check and the registration use the
            // session opened above.
            this.SendEvent(this._spsObject);
		    this.CheckSecurity(this._spsObject);

		    this.RegisterObject();

            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: LoadSpsObject Complete", new TestRunProperty("ObjectTypeID", this.ObjectTypeID.ToString()), new TestRunProperty("ObjectID", this.ObjectID.ToString()));
		}

	    public void ReloadSpsObject()
	    {
            // The object is re-read from the store and replaces the session's copy, while the
            // existing ObjectSessionID stays in use.
            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: ReloadSpsObject Start", new TestRunProperty("ObjectTypeID", ObjectTypeID.ToString()), new TestRunProperty("ObjectID", ObjectID.ToString()));

            // SPSObject mit AccessRights anfordern.
            var fragmentRequest = new ObjectRequest(ObjectTypeID, ObjectID, FragmentSelectOption.CreateObjectMapping);
            fragmentRequest.Load();
            _spsObject = fragmentRequest.SpsObject;

            //Prüfung ob das Objekt vom Type ID gelöscht ist
            if (_spsObject.ID == Guid.Empty)
                throw new SPSObjectLoadException(_resource.GetTypeString("DeletedSPSObject"));

            // Finished with the current Object. The new SPSObject has to be set to the Session.
            ObjectWriter.Instance.ReleaseSession(ObjectSessionID);

            // Puts the fresh object into the same session, so ObjectSessionID and everything keyed
            // by it stay valid.
            ObjectWriter.Instance.ReloadSessionObject(_spsObject, ObjectSessionID, 10000);

            this.SendEvent(this._spsObject);
            this.CheckSecurity(this._spsObject);

		    this.RegisterObject();

            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: ReloadSpsObject Complete", new TestRunProperty("ObjectTypeID", ObjectTypeID.ToString()), new TestRunProperty("ObjectID", ObjectID.ToString()));
	    }


        private void RegisterObject()
        {
            // Uses the current ObjectSessionID, so it must run after a session has been opened or
            // loaded.
            SessionUpdateObjectsManager.Instance.Register(this.GlobalSessionId, this.ObjectSessionID, this.IsUsedInTransaction);
        }


		/// <summary>
		///		Lädt das aktuelle SPSObject aus der Sitzung, reine GUID für die ObjectSessionID 
		///		ist nicht mehr ausreichend, die Klasse muss komplett vorliegen
		/// </summary>
		public virtual void LoadSessionSpsObject()
		{
            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: LoadSessionSpsObject Start", new TestRunProperty("ObjectTypeID", ObjectTypeID.ToString()), new TestRunProperty("ObjectID", ObjectID.ToString()));
            
            // No store access happens here; the object comes only from the existing session, and
            // the timeout handling of LoadSPSObjectFromSession applies.
            _spsObject = LoadSPSObjectFromSession(ObjectSessionID);
			this.SendEvent(this._spsObject);
		    this.CheckSecurity(this._spsObject);

            this.RegisterObject();

            PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: LoadSessionSpsObject Complete", new TestRunProperty("ObjectTypeID", ObjectTypeID.ToString()), new TestRunProperty("ObjectID", ObjectID.ToString()));
		}

		protected void SendEvent(SPSObject spsObject)
		{
			// Let the Object know the current object has been loaded.
			if (EventService.Instance.EventDefinitions.Contains(GenericObjectEvents.OnExternalReload))
			{
			    PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: OnExternalReload Start", new TestRunProperty("ObjectTypeID", this.ObjectTypeID.ToString()), new TestRunProperty("ObjectID", this.ObjectID.ToString()));
                
                var e = (EventObject)EventService.Instance.EventDefinitions[GenericObjectEvents.OnExternalReload].CreateInstance();
				e.ObjectID = spsObject.ObjectID;
				e.ObjectTypeID = spsObject.TypeID;
				e.SpsObject = spsObject;
				
				//Ajax: Exception wird durch die Sendelogik geworfen und soll auf der Anzeigeseite angezeigt werden
				try
				{
					EventService.Instance.SendEvent(e);
				}
				catch(Exception exp)
				{
                    System.Diagnostics.Trace.WriteLine(exp.ToString());
					// On normal requests a listener failure becomes an alert and loading
					// continues; on callbacks it propagates.
					if (!this.Page.IsCallback)
						RegisterStartupAlert(_resource.GetTypeString("Text356"), exp.Message);
					else
						throw ;
				}

                PerformanceDataController.Instance.LogData("DataObjectDlg", "Server: OnExternalReload Complete", new TestRunProperty("ObjectTypeID", this.ObjectTypeID.ToString()), new TestRunProperty("ObjectID", this.ObjectID.ToString()));                
			}
		}

        private void CheckSecurity(SPSObject spsObject)
        {
            // Rights are looked up for the type's class table; an empty table name gives None and
            // thus read-only.
            AccessRights rights = (!string.IsNullOrEmpty( spsObject.TypeClassTable.TableName ) ? spsObject.AccessRights[ spsObject.TypeClassTable.TableName ] : AccessRights.None);

            if ( (rights & AccessRights.Read) == 0 )
            {
                // This only ever sets the flag. Because the flag lives in ViewState, it stays set
                // for later postbacks of the page.
                this.ReadOnlyBySecurity = true;
            }
        }

		/// <summary>
		///		Write the the current Control-Array to the SPS-Object.
		/// </summary>
		public virtual void WriteSpsObject()
		{
            // Virtual hook; by default the object is saved through UpdateSPSObject.
            UpdateSPSObject();
		}

        /// <summary />
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Fallbackfunction")]
        protected virtual void UpdateSPSObject()
        {
            // Cleared first, so an error flag from an earlier save cannot block this one.
            this.CurrentExecutionResult = false;

            var objectInfo = new ObjectUpdateInfo(GlobalSessionId, ObjectSessionID, UpdateOrder, PendingControlEvent, this.CustomDataContainer);

            // Inside a transaction the save is only marked and the object is left out; otherwise
            // the object is saved at once.
            if (IsUsedInTransaction)
            {
                objectInfo.PendingControlEvent.SpsObject = null;

                SessionUpdateObjectsManager.Instance.MarkAsSaved(objectInfo);
            }
            else
            {
                objectInfo.PendingControlEvent.SpsObject = SpsObject;
                SessionUpdateObjectsManager.Instance.Save(objectInfo);
            }

            if (!IsUsedInTransaction)
                ParseResult(objectInfo);
            else
                updateDataResult = UpdateDataResult.MarkedAsSaved;
        }

		protected void ParseResult(ObjectUpdateInfo objectInfo)
		{
            // Example: an error result with an exception throws it and leaves the flags unchanged.
            // An error without one sets CurrentExecutionResult to true. A null result changes
            // nothing.
            if (objectInfo.Result != null && objectInfo.Result.Exception != null && objectInfo.Result.IsError)
            {
                throw objectInfo.Result.Exception;
            }
            if (objectInfo.Result != null)
            {
                this.CurrentExecutionResult = objectInfo.Result.IsError;
                this._isMainObject = objectInfo.Result.IsMainObject;
            }
		}

		private void CheckButtons()
		{
			// Applied only when security did not already make the dialog read-only and ReadOnly is
			// set.
			if (!ReadOnlyBySecurity && ReadOnly)
			{
				ControlReadOnly(Page.Controls, true);
			}
		}

		private void ControlReadOnly(System.Web.UI.ControlCollection cCollection, bool readOnly)
		{
			// Walks the control tree depth-first and sets the flag on every ISPSControl found.
			for (int i = 0; i < cCollection.Count; i++)
			{
				if (cCollection[i] as ISPSControl != null)
					((ISPSControl)cCollection[i]).ReadOnly = readOnly;
                if (cCollection[i].HasControls())
                    ControlReadOnly(cCollection[i].Controls, readOnly);
			}
		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
			CheckButtons();

			// After a timeout a pending OK or Apply becomes a refresh, and OnLoad treats
			// RefreshFired as a reason to initialize again.
			if (_isSessionTimeout)
			{
			    if (PendingControlEvent.FireEvent == ControlEvent.OkFired || PendingControlEvent.FireEvent == ControlEvent.ApplyFired)
			    {
			        PendingControlEvent.FireEvent = ControlEvent.RefreshFired;
			    }
			}

			base.OnPreRenderComplete(e);
		}

		private void RegisterRefreshObjectDetailsContext()
		{
            // Registered through ScriptManager; tells the client to refresh the object details
            // view.
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, GetType(), "RefreshObjectDetails", "$(function(){Valnonex.ContextAggregator.publish( new Valnonex.ObjectDetailsContext(true))});", true);
		}
        protected override void RegisterScripts()
        {
            // Exposes the current session ID to client scripts as g_SessionID.
            RegisterGlobalVariable("g_SessionID", this.ObjectSessionID.ToString());
        }

        private void ShowConcurrencyForm(bool closeDialog)
        {
            // Placeholders 0 to 6 fill in the IDs, the localized error, the closeDialog flag, the
            // SaveBeforeActionExecute flag and ActionInfo; doubled braces are literal braces in
            // the script. A dialog result of 2 retries the save, 1 calls Reload, and any other
            // value does nothing.
            string script = string.Format(@"
									var actionInfo = {5} ? '{6}' : null;
									var g_dlgAction = OpenStdDialog(
																	'Controls/Dialogs/Concurrency/ConcurrencyDialog.aspx',
																	'SessionID={0}&TypeID={1}&ObjectID={2}', '',
																	560, 470, 0, '{3}', false, true
															) || 0;
									var method = null;
									
									switch(g_dlgAction)
									{{
										case 2:
											method = actionInfo ? 'ApplyBeforeActionExecute' : ({4} ? 'OK' : 'Apply');
											break;
										case 1:
											method = 'Reload';
											break;
									}}

									method && $(function(){{SPS.DialogContentContainer.Event[method](actionInfo);}});
									", this.ObjectSessionID, this.ObjectTypeID, this.ObjectID, GRM.GetString(typeof(DataObjectDlg), "ConcurrencyError"), closeDialog?1:0, SaveBeforeActionExecute?1:0, ActionInfo);

            this.ClientScript.RegisterStartupScript(this.GetType(), "ConcurrencyMerge", script, true);
        }
        #endregion

        public bool ReadOnly
        {
            get
            {
                // The first read stores false, so ViewState always holds a value afterwards.
                if(ViewState["ReadOnly"] == null) ReadOnly = false;
                return (bool)ViewState["ReadOnly"];
            }
            set
            {
                ViewState["ReadOnly"] = value;
            }
        }

        protected bool ReadOnlyBySecurity
        {
            get
            {
                // Same default-on-first-read rule as ReadOnly.
                if(ViewState["ReadOnlyBySecurity"] == null) ReadOnlyBySecurity = false;
                return (bool)ViewState["ReadOnlyBySecurity"];
            }
            set
            {
                ViewState["ReadOnlyBySecurity"] = value;
            }
        }

        protected bool CurrentExecutionResult
        {
            get
            {
                // Plain accessor for the flag that ParseResult sets.
                return _currentExecutionResult;
            }
            set
            {
                _currentExecutionResult = value;
            }
        }

        protected bool IsMainObject
        {
            get
            {
                // Plain accessor for the flag that ParseResult sets.
                return _isMainObject;
            }
            set
            {
                _isMainObject = value;
            }
        }
    }
}
