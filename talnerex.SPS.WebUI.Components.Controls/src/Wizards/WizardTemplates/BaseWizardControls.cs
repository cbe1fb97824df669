using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using System.Web.Services;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.ObjectReflector;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Engines;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates
{
    /// <summary>
    /// Wizard page base that keeps the edited record in session data keyed by ObjectSessionID and
    /// passes user input between pages through the Serializable UserData held by Wizard.
    /// </summary>
    public abstract class WizardDataPageControl<WizardData> : BaseWizardUserControl, ISPSBoundControlsContainer, ISessionDataContainer, IWizardDataContainer<WizardData>
    where WizardData : new()
    {
        #region Fields

        /// <summary>
        /// Set only during the non-postback load of this request; it is a plain field, so it reads
        /// false again on every later request.
        /// </summary>
        private bool _isWizardFirstLoad;

        #endregion

        #region Methods (Public)

        /// <summary>
        /// Validates the page data.
        /// </summary>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public virtual bool ValidatePageData()
        {
            return true;
        }

        /// <summary>
        /// Collects the page data.
        /// </summary>
        public virtual void CollectPageData()
        {
        }

        #endregion

        #region Methods (Static, Public)

        protected static T GetService<T>()
        {
            // The cast throws InvalidCastException if the worker registered for T is of another
            // type.
            return (T)EngineProxy.GetWorker(typeof(T));
        }

        #endregion

        #region Properties (Public)
        /// <summary>
        /// Information that will be serialized between page requests, must be [Serializable].
        /// </summary>
        /// <value>The user data.</value>
        public UserDataInfo<WizardData> UserData
        {
            get
            {
                // Created lazily, so a page reading UserData first sets up the shared instance the
                // other pages then see.
                if (Wizard.UserData == null)
                {
                    Wizard.UserData = new UserDataInfo<WizardData>();
                }

                // Throws InvalidCastException if another page put a UserDataInfo with a different
                // WizardData type on the same Wizard.
                return (UserDataInfo<WizardData>) Wizard.UserData;
            }
            set
            {
                Wizard.UserData = value;
            }
        }

        /// <summary>
        /// If true page requires a task context, that will be sent on the Init step from Query parameters.
        /// </summary>
        /// <value><c>true</c> if [requires data context]; otherwise, <c>false</c>.</value>
        public virtual bool RequiresDataContext
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Returns true if Wizard is first time loaded (i.e. entry point)
        /// </summary>
        protected bool IsWizardFirstLoad
        {
            get { return _isWizardFirstLoad; }
        }

        #endregion

        #region Methods (Protected)
        /// <summary>
        /// Executes on wizard load event. If you need to override OnLoad method check OnWizardLoad execution.
        /// </summary>
        protected virtual void OnWizardLoad()
        {
        }

        #endregion

        protected bool IsPagePostBack
        {
            get
            {
                // Kept in ViewState, so it is true only from the second load of this control
                // onward; IsPostBack alone would also be true on a postback that first shows this
                // page.
                object val = ViewState["IsPagePostBack"];

                return val != null ? (bool)val : false;
            }
        }

        private bool IsPageLoaded
        {
            get
            {
                object val = ViewState["IsPageLoaded"];

                return val != null ? (bool)val : false;
            }
            set
            {
                ViewState["IsPageLoaded"] = value;
            }
        }

        #region Methods (Override)

        /// <summary>
        /// OnLoad event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Client scripts are registered at PreRenderComplete because UserData.ObjectSessionID
            // may only be set later in the request, when DataObject is first read.
            Page.PreRenderComplete += OnPagePreRenderComplete;

            // Exposes SessionDataContainerHelper to client script so the unload handler can clear
            // the session data.
            Ajax.Utility.RegisterTypeForAjax(typeof(SessionDataContainerHelper));

            if (!IsPostBack)
            {
                _isWizardFirstLoad = true;

                if (RequiresDataContext)
                {
                    // Must run before ClearTemporarySessionData and OnWizardLoad so that
                    // SelectObjects and ActionId are filled when derived pages first read them.
                    LoadDataContext();
                }

                // A fresh entry drops any temporary data left under this ObjectSessionID.
                ClearTemporarySessionData();
            }

            // The same key is used each request, so the block is emitted once per page and type.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "Wizard_ObjectSessionID",
                string.Format("<script> ObjectSessionID = '{0}'; </script>", ObjectSessionID));

            // The first load only marks the page as loaded; every load after it sets
            // IsPagePostBack.
            if (!IsPageLoaded)
            {
                IsPageLoaded = true;
            }
            else
            {
                ViewState["IsPagePostBack"] = true;
            }

            // Runs after the flags above are set and before base.OnLoad, so overrides can read
            // IsWizardFirstLoad and IsPagePostBack.
            OnWizardLoad();

            base.OnLoad(e);
        }

        private void OnPagePreRenderComplete(object sender, EventArgs args)
        {
            RegisterClientScripts();
        }

        #endregion

        #region Helper Methods

        private void RegisterClientScripts()
        {
            // Skipped until an object session exists, that is until DataObject has been read at
            // least once.
            if (Page != null && UserData.ObjectSessionID != Guid.Empty)
            {
                // Chains any existing onunload handler and clears the object session when the
                // window closes, unless window.SubmitInProcess says a submit is under way.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "OnUnloadScript",
                    string.Format(
                    "$(function(){{var unl = window.onunload; window.onunload = function(){{unl && unl(); !window.SubmitInProcess && window.SessionDataContainerHelper && SessionDataContainerHelper.ClearSession && SessionDataContainerHelper.ClearSession('{0}') }};}})",
                    UserData.ObjectSessionID), true);
            }
        }

        private bool LoadDataContext()
        {
            // A missing or unparsable query value gives Guid.Empty and nothing is loaded.
            Guid dataContext = ConvertHelper.ParseGuid(Request.QueryString[TaskManager.DataContextField], Guid.Empty);

            if (dataContext != Guid.Empty)
            {
                // The cast throws if the context is not a GenericContext.
                var context = (GenericContext)TaskManager.Instance.GetContext(dataContext);

                DataContextId = dataContext;

                int index = 0;

                // SelectedTypes is read by position, so it must have at least as many entries as
                // SelectedObjects.
                foreach (Guid objectId in context.SelectedObjects)
                {
                    UserData.SelectObjects.Add(objectId, Guid.Empty, context.SelectedTypes[index]);
                    index++;
                }

                if (context.CustomData.ContainsKey("@TaskId"))
                {
                    UserData.ActionId = ConvertHelper.ParseGuid(context.CustomData["@TaskId"], Guid.Empty);
                }

                return true;
            }

            return false;
        }
        #endregion
        #region On Finish navigatic methods

        /// <summary>
        /// OnNext event.
        /// </summary>
        /// <returns><c>true</c> if it is ok to go to page, <c>false</c> otherwise.</returns>
        public override bool OnNext()
        {
            if (ValidatePageData())
            {
                CollectPageData();
                // Temporary data is dropped only after the page has validated and collected, so
                // CollectPageData can still read it.
                ClearTemporarySessionData();
                return base.OnNext();
            }

            return false;
        }

        /// <summary>
        /// OnBack event.
        /// </summary>
        /// <returns><c>true</c> if it is ok to go to the previous page, <c>false</c> otherwise.</returns>
        public override bool OnBack()
        {
            // Back does not validate, so partial input is still collected and kept.
            CollectPageData();
            ClearTemporarySessionData();
            return base.OnBack();
        }

        /// <summary>
        /// OnFinish event.
        /// </summary>
        /// <returns><c>true</c> if it is ok to finish the wizard, <c>false</c> otherwise.</returns>
        public override bool OnFinish()
        {
            if (ValidatePageData())
            {
                CollectPageData();
                OnComplete();

                // OnComplete has already run even when OnClose refuses, and the wizard stays open
                // in that case.
                if (OnClose())
                {
                    if (DataObjectChanged != null)
                    {
                        DataObjectChanged(this,
                            new DataObjectChangedEventArgs(ControlEvent.OkFired, DataObject));
                    }

                    // Raised before the object session is closed, so handlers still see the live
                    // DataObject.
                    CloseWizard();

                    return base.OnFinish();
                }
            }
            return false;
        }

        /// <summary>
        /// OnCancel event.
        /// </summary>
        /// <returns><c>true</c> if it is ok to cancel, <c>false</c> otherwise.</returns>
        public override bool OnCancel()
        {
            ClearTemporarySessionData();
            // Clears the session entry that holds the edited record; temporary data of this
            // control is cleared first.
            CloseObjectSession(UserData);
            return base.OnCancel();
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Executes when the wizard is finished, before OnClose.
        /// </summary>
        protected virtual void OnComplete()
        {
        }

        /// <summary>
        /// Executes on OnClose event.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public virtual bool OnClose()
        {
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the wizard and disposes all in-memory objects.
        /// </summary>
        protected void CloseWizard()
        {
            ClearTemporarySessionData();
            CloseObjectSession(UserData);
        }
        #endregion



        protected virtual SPSObject DataObject
        {
            get
            {
                if (UserData.DataObject == null)
                {
                    // Loads or creates the record on first access and caches it in UserData; the
                    // field is NonSerialized, so it is rebuilt from session data after UserData is
                    // restored.
                    InitializeObjectSession(UserData);
                }

                return UserData.DataObject;
            }
            set
            {
                UserData.DataObject = value;
            }
        }

        public SPSObject AttachedObject
        {
            get
            {
                return SpsObject;
            }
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

        public virtual Guid ObjectID
        {
            get {
                // Guid.Empty here makes InitializeObjectSession create a new record.
                if (UserData.SelectObjects.Count > 0)
                {
                    return UserData.SelectObjects[0].ObjectId;
                }
                else
                {
                    return Guid.Empty; 
                }
            }
        }

        public virtual Guid ObjectTypeID
        {
            get
            {
                // Throws when SelectObjects is empty, including in the create-new case, unless an
                // override supplies the type.
                return UserData.SelectObjects[0].TypeId;
            }
        }

        public virtual bool ReadOnly
        {
            get { return false; }
            set { }
        }

        public virtual SPSObject SpsObject
        {
            get
            {
                return DataObject;
            }
        }

        public virtual void WriteSpsObject()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #region Method

        /// <summary>
        /// Determines what elements should be added\removed from task changed related collection
        /// </summary>
        /// <param name="changedObject">Object that is changes related collection</param>
        /// <param name="className">Class of collection.</param>
        /// <param name="attribute">Attribute of collection.</param>
        /// <param name="itemsRemoved">The items removed.</param>
        /// <param name="itemsAdded">The items added.</param>
        public static void ParseDifference(SPSObject changedObject, string className, string attribute,
            out List<Guid> itemsRemoved, out List<Guid> itemsAdded)
        {
            //Prepare data
            var dbObject = ObjectRequest.GetSPSObject(changedObject.TypeID, changedObject.ObjectID);
            // Compares the stored related list with the edited one; items in both are in neither
            // result.
            ArrayList uidsDb = dbObject.Related[className, attribute].GetRef();
            ArrayList uidsChanged = changedObject.Related[className, attribute].GetRef();

            itemsRemoved = new List<Guid>();

            foreach (Guid objectId in uidsDb)
            {
                if (!uidsChanged.Contains(objectId))
                {
                    itemsRemoved.Add(objectId);
                }
            }

            itemsAdded = new List<Guid>();
            // The Contains checks are linear, so the cost grows with the product of the two list
            // sizes.
            foreach (Guid uid in uidsChanged)
            {
                if (!uidsDb.Contains(uid))
                {
                    itemsAdded.Add(uid);
                }
            }

        }

        public T GetSessionData<T>(string key)
        {
            return SessionDataContainerHelper.GetSessionData<T>(ObjectSessionID, key);
        }
        public T SetSessionData<T>(string key, T sessionData)
        {
            return SessionDataContainerHelper.SetSessionData<T>(ObjectSessionID, key, sessionData);
        }

        public Guid ObjectSessionID
        {
            get
            {
                // A new sequential id is stored in ViewState on first read and kept across
                // postbacks of this control; it is separate from UserData.ObjectSessionID.
                return (Guid)(ViewState["ObjectSessionID"] ?? (ViewState["ObjectSessionID"] = SequentialGuid.NewSqlGuid()));
            }
        }

        protected virtual void ClearTemporarySessionData()
        {
            SessionDataContainerHelper.Clear(ObjectSessionID);
        }
        #endregion

        #region Helper Methods

        private void InitializeObjectSession(UserDataInfo<WizardData> userData)
        {
            // Assigns the id on first use; CloseObjectSession and the unload script do nothing
            // while it is empty.
            Guid objectSessionID = userData.ObjectSessionID == Guid.Empty
                ? (userData.ObjectSessionID = SequentialGuid.NewSqlGuid())
                : userData.ObjectSessionID;

            // A record already cached under the session id is reused, so edits survive between
            // wizard pages.
            SPSObject objectToEdit = SessionDataContainerHelper.GetSessionData<SPSObject>(objectSessionID, "%DataObject%");
            if (objectToEdit == null)
            {
                Guid objectId = ObjectID;
                Guid typeId = ObjectTypeID;
                // No selected object means a new record with a fresh sequential id.
                bool createNew = objectId == Guid.Empty;

                Guid newObjectId = createNew ? SequentialGuid.NewSqlGuid() : objectId;
                objectToEdit = createNew ? ObjectRequest.CreateObject(typeId, newObjectId) : ObjectRequest.GetSPSObject(typeId, newObjectId);

                SessionDataContainerHelper.SetSessionData(objectSessionID, "%DataObject%", objectToEdit);
            }

            userData.DataObject = objectToEdit;
        }

        private static void CloseObjectSession(UserDataInfo<WizardData> userData)
        {
            if (userData.ObjectSessionID != Guid.Empty)
            {
                SessionDataContainerHelper.Clear(userData.ObjectSessionID);
            }
        }

        #endregion
    }
    #region UserDataInfo class

    /// <summary>
    /// Serializable placeholder for use as WizardData when a page needs no custom data.
    /// </summary>
    [Serializable]
    public class StubInfo

    {

    }
    /// <summary>
    /// Class used to store user inputable information for wizard pages.
    /// </summary>
    /// <typeparam name="WizardData">Wizard page storage type.</typeparam>
    [Serializable]
    public class UserDataInfo<WizardData> where WizardData : new()
    {
        #region Fields (Private)
        /// <summary>
        /// Object, received on Object Request before the wizard starts.
        /// </summary>
        [NonSerialized]
        private SPSObject _dataObject=null;

        /// <summary>
        /// User entered custom data contract.
        /// </summary>
        /// <value>The data.</value>
        private WizardData _dataContract;

        /// <summary>
        /// Selected objects collection.
        /// </summary>
        /// <value>The select objects.</value>
        private FragmentInfoCollection _selectObjects;

        /// <summary>
        /// Selected action.
        /// </summary>
        /// <value>The action.</value>
        private Guid _actionID;

        /// <summary>
        /// Guid.Empty means no object session has been opened yet.
        /// </summary>
        private Guid _objectSessionID = Guid.Empty;
        #endregion

        #region Properties (Public)
        /// <summary>
        /// Gets or sets the user entered custom data contract.
        /// </summary>
        /// <value>The user input data.</value>
        public WizardData CustomData
        {
            get
            {
                // Created on demand, so CustomData never returns null for a reference-type
                // WizardData.
                if (_dataContract == null)
                {
                    _dataContract = new WizardData();
                }

                return _dataContract;
            }
            set
            {
                _dataContract = value;
            }

        }

        /// <summary>
        /// Gets or sets the collection of selected objects.
        /// </summary>
        /// <value>The select objects.</value>
        public FragmentInfoCollection SelectObjects
        {
            get
            {
                return _selectObjects ?? (_selectObjects = new FragmentInfoCollection());
            }
            set
            {
                _selectObjects = value;
            }
        }

        /// <summary>
        /// Gets or sets the data object, passed from control before wizard processing.
        /// </summary>
        /// <value>The data object.</value>
        public SPSObject DataObject
        {
            get
            {
                return _dataObject;
            }
            set
            {
                _dataObject = value;
            }
        }

        /// <summary>
        /// Gets or sets the action id, which is executed by the wizard.
        /// </summary>
        /// <value>The action ID.</value>
        public Guid ActionId
        {
            get
            {
                return _actionID;
            }
            set
            {
                _actionID = value;
            }
        }

        

        /// <summary>
        /// Gets or sets the object session ID for temporary TypeCoresponding objects.
        /// </summary>
        /// <value>The object session ID.</value>
        public Guid ObjectSessionID
        {
            get
            {
                return _objectSessionID;
            }
            set
            {
                _objectSessionID = value;
            }
        }

        #endregion
    }

    #endregion
}
