/*
 * Extends a data-object dialog with an attached object that is edited alongside the main one. The
 * attached object is found through the main object's SPSAffectedObjectsClassDescriptor fragments,
 * then loaded or created and opened in its own ObjectWriter session. That session is registered
 * with SessionUpdateObjectsManager, and its ID is kept in ViewState so postbacks can reload the
 * object from the session. Save and cancel submit the attached update with an order one higher
 * than the main one: inside a transaction they are only marked, otherwise they run at once and the
 * result is parsed. Attached custom data sits in container session storage under a per-dialog key.
 */
using System;
using System.Diagnostics;
using Valnonex.PerformanceMonitoring.Server;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public abstract class MultipleDataObjectDlg : DataObjectDlg, ISessionMultipleDataObjectContainer, ISessionDataContainer
    {
        /// <summary>
        /// Attached object for the current request; LoadSpsObject replaces it, and LoadViewState
        /// and LoadSessionSpsObject rebuild it from the ObjectWriter session.
        /// </summary>
        protected DataLayer.SPSObject spsObjectAtt = null;
        protected Guid objectIDAtt = Guid.Empty;
        protected Guid objectTypeIDAtt = Guid.Empty;

        public SPSObject SpsObjectAtt
        {
            get
            {
                return this.spsObjectAtt;
            }
        }

        static MultipleDataObjectDlg()
        {
            // A static constructor runs once per application domain, so this single handler serves
            // every dialog: whenever ObjectWriter reports a deleted session, the data stored for
            // that session ID is cleared.
            ObjectWriter.Instance.OnDeleted += MultipleDataObjectDlg_SessionObjectDeleted;
        }

        private static void MultipleDataObjectDlg_SessionObjectDeleted(object sender, Guid sessionId)
        {
            DataObjectDlg.ClearSessionData(sessionId);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
            {
                // On the first request only, a new sequential GUID string becomes this dialog's
                // key for attached custom data and the container under it is reset; ViewState
                // keeps the key on postbacks.
                ObjectWriterCustomDataSessionIDUniqueAtt = SequentialGuid.NewSqlGuid().ToString();
                CustomDataContainerAtt = null;
            }
        }

        protected override bool OnOK()
        {
            bool closeHost;

            // If no save operation has taken place, assume that this dialog
            // was a preview window without changes and is automatically
            // closed, therefore no interference with the windows manager can
            // occur.

            if (!(closeHost = base.OnOK()))
            {
                // Dialog has been closed by child, do not force close.
                return closeHost;
            }
            // Reached only when base.OnOK says the host should close. The attached custom data is
            // dropped, and the attached ObjectWriter session is closed and its ID reset to
            // Guid.Empty.
            CustomDataContainerAtt = null;

            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                ObjectWriter.Instance.CloseSession(this.ObjectSessionIDAtt);
                this.ObjectSessionIDAtt = Guid.Empty;
            }
            return closeHost;
        }

        protected override bool OnCancel()
        {
            bool result = false;
            bool closeHost;

            try
            {
                if (this.ObjectSessionIDAtt != Guid.Empty)
                {
                    // The attached update uses UpdateOrder + 1, one step after the main object's
                    // order, and carries the attached custom data.
                    ControlEventInfo cei =
                        new ControlEventInfo(this.PendingControlEvent.Initiator, this.PendingControlEvent.FireEvent,
                                             this.PendingControlEvent.SourceAction, AttachedObject);
                    ObjectUpdateInfo oui = new ObjectUpdateInfo(this.GlobalSessionId, this.ObjectSessionIDAtt,
                                                                this.UpdateOrder + 1,
                                                                cei, CustomDataContainerAtt);
                    // Inside a transaction the cancel is only marked, and the method returns true
                    // just below without calling base.OnCancel or doing any cleanup. Outside a
                    // transaction the cancel runs now and result becomes true, which later leads
                    // to RegisterWindowClose.
                    if (this.IsUsedInTransaction)
                    {
                        SessionUpdateObjectsManager.Instance.MarkAsCanceled(oui);
                    }
                    else
                    {
                        SessionUpdateObjectsManager.Instance.Cancel(oui);
                        oui.Result.IsMainObject = result = true;
                    }
                    if (!this.IsUsedInTransaction)
                        ParseResult(oui);
                    else
                        this.updateDataResult = UpdateDataResult.MarkedAsCanceled;

                    if (this.IsUsedInTransaction)
                        return true;
                }
            }
            catch (SPSSecurityException spsSecurityException)
            {
                // Both catch blocks act alike: the result becomes Failed, and an ordinary postback
                // shows an alert and returns false, while a callback rethrows.
                System.Diagnostics.Trace.WriteLine(spsSecurityException.ToString());
                this.updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(spsSecurityException);
                else
                    throw;
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                this.updateDataResult = UpdateDataResult.Failed;
                if (!this.Page.IsCallback)
                    RegisterStartupAlert(ex);
                else
                    throw;
                return false;
            }

            // base.OnCancel decides whether the host closes; the cleanup below runs only then, so
            // a refused close leaves the attached session open.
            closeHost = base.OnCancel();

            if (closeHost)
            {
                if (result)
                {
                    // result is true only after a non-transactional cancel of an open attached
                    // session, so only that case registers an explicit window close.
                    RegisterWindowClose(true);
                }
                if (this.ObjectSessionIDAtt != Guid.Empty)
                {
                    ObjectWriter.Instance.CloseSession(this.ObjectSessionIDAtt);
                }
                // This runs while ObjectSessionIDAtt still holds its value, because the override
                // below needs that ID to clear the attached session's data; resetting the ID first
                // would skip that step.
                ClearTemporarySessionData();
                CustomDataContainerAtt = null;
                ObjectSessionIDAtt = Guid.Empty;
                // since canceled object can be recreated, it can be the case that the object is created again and saved into the same object session. this leads to the effect that the object is only written if a refresh is manually executed. this behaviour is avoided by clearing the ObjectSessionId on cancel.
                ObjectSessionID = Guid.Empty;
            }
            return closeHost;
        }

        protected override void ClearTemporarySessionData()
        {
            base.ClearTemporarySessionData();
            // The attached session's data is cleared after the base class clears its own, and only
            // while an attached session is open.
            if (ObjectSessionIDAtt != Guid.Empty)
            {
                DataObjectDlg.ClearSessionData(ObjectSessionIDAtt);
            }
        }

        public override void LoadSpsObject()
        {
            // The main object loads first because the attached object comes from its fragments;
            // any attached session left from an earlier load is then closed before a new one
            // opens.
            base.LoadSpsObject();
            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                ObjectWriter.Instance.CloseSession(this.ObjectSessionIDAtt);
                this.ObjectSessionIDAtt = Guid.Empty;
            }

            this.spsObjectAtt = GetAttachedObject(this.SpsObject);
            if (this.spsObjectAtt != null)
            {
                // Only a found attached object gets its own session, stored in ViewState, followed
                // by SendEvent and registration; with no attached object, nothing is registered.
                this.ObjectSessionIDAtt = ObjectWriter.Instance.OpenSession(this.spsObjectAtt);
                SendEvent(this.spsObjectAtt);
                RegisterObject();
            }
        }

        public override void LoadSessionSpsObject()
        {
            base.LoadSessionSpsObject();
            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                // With no open attached session, spsObjectAtt keeps its current value instead of
                // being cleared.
                this.spsObjectAtt = LoadSPSObjectFromSession(this.ObjectSessionIDAtt);
                SendEvent(this.spsObjectAtt);
                RegisterObject();
            }
        }

        private void RegisterObject()
        {
            // Registers the attached session under the dialog's GlobalSessionId, the same ID that
            // UpdateSPSObject passes to Save.
            SessionUpdateObjectsManager.Instance.Register(GlobalSessionId, this.ObjectSessionIDAtt, true);
        }

        protected override void UpdateSPSObject()
        {
            // Builds up to two updates. The attached one exists only when an attached session is
            // open and gets UpdateOrder + 1; the main one gets UpdateOrder. For example,
            // UpdateOrder 3 gives the main object 3 and the attached object 4.
            this.CurrentExecutionResult = false;
            ObjectUpdateInfo oui = null;
            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                ControlEventInfo cei = new ControlEventInfo(this.PendingControlEvent.Initiator, this.PendingControlEvent.FireEvent,
                                                            this.PendingControlEvent.SourceAction, this.AttachedObject);
                oui = new ObjectUpdateInfo(this.GlobalSessionId, this.ObjectSessionIDAtt,
                                                                            this.UpdateOrder + 1,
                                                                            cei, this.CustomDataContainerAtt);

            }
            ControlEventInfo mainControlEvent = new ControlEventInfo(this.PendingControlEvent.Initiator, this.PendingControlEvent.FireEvent,
                                                    this.PendingControlEvent.SourceAction, this.PendingControlEvent.SpsObject);
            ObjectUpdateInfo mainObjectUpdate = new ObjectUpdateInfo(this.GlobalSessionId, ObjectSessionID,
                                this.UpdateOrder, mainControlEvent, this.CustomDataContainer);
            
            if (this.IsUsedInTransaction)
            {
                // In a transaction both updates are only marked as saved, with their SpsObject
                // cleared; nothing is written, and the result becomes MarkedAsSaved.
                if (oui != null)
                {
                    oui.PendingControlEvent.SpsObject = null;
                    SessionUpdateObjectsManager.Instance.MarkAsSaved(oui);
                }
                mainObjectUpdate.PendingControlEvent.SpsObject = null;
                SessionUpdateObjectsManager.Instance.MarkAsSaved(mainObjectUpdate);
            }
            else
            {
                if (oui != null)
                {
                    // Outside a transaction each update carries its object, and the attached one
                    // is marked before the main one. Save then writes everything under
                    // GlobalSessionId, and only the main update is flagged as main and parsed.
                    oui.PendingControlEvent.SpsObject = this.SpsObjectAtt;
                    SessionUpdateObjectsManager.Instance.MarkAsSaved(oui);
                }
                mainObjectUpdate.PendingControlEvent.SpsObject = this.SpsObject;
                SessionUpdateObjectsManager.Instance.MarkAsSaved(mainObjectUpdate);
                SessionUpdateObjectsManager.Instance.Save(GlobalSessionId, false);
                mainObjectUpdate.Result.IsMainObject = true;
            }

            if (!this.IsUsedInTransaction)
            {
                ParseResult(mainObjectUpdate);
            }
            else
                this.updateDataResult = UpdateDataResult.MarkedAsSaved;
        }

        /// <summary>
        /// Returns the object described by the first usable row of
        /// SPSAffectedObjectsClassDescriptor, or null when the main object, the table or any rows
        /// are missing. A row with both IDs is loaded. A row with a type ID but no object ID, or
        /// whose load gives null, gets a newly created object, and its IDs are written back into
        /// that row of the main object. For example, ObjectTypeID set with ObjectID DBNull creates
        /// a new object and stores its ID in the row. Rows without a type ID are skipped.
        /// </summary>
        private SPSObject GetAttachedObject(SPSObject spsObject)
        {
            if (spsObject == null)
                return null;

            if (!spsObject.ObjectDataSet.Tables.Contains("SPSAffectedObjectsClassDescriptor"))
                return null;

            int count = spsObject.GetFragmentCount("SPSAffectedObjectsClassDescriptor");
            if (count <= 0)
                return null;
            SPSObject specialObject = null;
            for (int i = 0; i < count; i++)
            {
                Guid objectTypeId = Guid.Empty;
                Guid targetObjectId = Guid.Empty;
                // Each ID stays Guid.Empty when its column is absent or its cell is DBNull, so
                // both cases count as missing.
                if (spsObject.ObjectDataSet.Tables["SPSAffectedObjectsClassDescriptor"].Columns.Contains("ObjectTypeID")
                    && spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectTypeID"] != DBNull.Value)
                    objectTypeId = (Guid)spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectTypeID"];
                if (spsObject.ObjectDataSet.Tables["SPSAffectedObjectsClassDescriptor"].Columns.Contains("ObjectID")
                    && spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectID"] != DBNull.Value)
                    targetObjectId = (Guid)spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectID"];
                if (objectTypeId != Guid.Empty && targetObjectId != Guid.Empty)
                {
                    ObjectRequest or = new ObjectRequest(objectTypeId, targetObjectId, FragmentSelectOption.Simple);
                    or.Load();
                    specialObject = or.SpsObject;
                }

                if ((objectTypeId != Guid.Empty && targetObjectId == Guid.Empty) || ((objectTypeId != Guid.Empty && targetObjectId != Guid.Empty) && specialObject == null))
                {
                    //ObjectGuid für das neue Objekt vergeben
                    specialObject = talnerex.SPS.DataLayer.ObjectRequest.CreateObject(objectTypeId, SequentialGuid.NewSqlGuid());
                    //guid nach Fragment reinschreiben
                    spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectID"] = specialObject.ObjectID;
                    spsObject["SPSAffectedObjectsClassDescriptor", i]["ObjectTypeID"] = specialObject.TypeID;
                }
                // Returning on the first row that yields an object means specialObject is null at
                // the start of every pass, and later rows are never read.
                if (specialObject != null)
                {
                    return specialObject;
                }
            }
            return null;
        }

        protected override void LoadViewState(object savedState)
        {
            // After base.LoadViewState, ObjectSessionIDAtt can be read from ViewState again, so
            // each postback rebuilds the attached object from its session, or clears it when no ID
            // is stored.
            base.LoadViewState(savedState);
            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                this.spsObjectAtt = LoadSPSObjectFromSession(this.ObjectSessionIDAtt);
            }
            else
            {
                this.spsObjectAtt = null;
            }
        }

        protected override void ReleaseSession()
        {
            // The attached session is released and its ID reset before base.ReleaseSession handles
            // the main one.
            if (this.ObjectSessionIDAtt != Guid.Empty)
            {
                ObjectWriter.Instance.ReleaseSession(this.ObjectSessionIDAtt);
                this.ObjectSessionIDAtt = Guid.Empty;
            }
            base.ReleaseSession();
        }

        #region CustomData

        protected virtual CustomDataContainer CustomDataContainerAtt
        {
            get
            {
                // Because the holder's container field is NonSerialized, a holder can come back
                // with a null container. In that case, or when no holder exists, a new empty
                // container is stored under the dialog's key and taken from SetSessionData's
                // result. Every access reads session storage again.
                CustomDataContainerHolder customDataContaierHolder =
                    GetSessionData<CustomDataContainerHolder>(ObjectWriterCustomDataSessionIDUniqueAtt);
                if (customDataContaierHolder == null)
                {
                    customDataContaierHolder = new CustomDataContainerHolder();
                }
                CustomDataContainer customDataContainer = customDataContaierHolder.CustomDataContainer;
                if (customDataContainer == null)
                {
                    customDataContaierHolder.CustomDataContainer = new CustomDataContainer();
                    return
                        (SetSessionData(ObjectWriterCustomDataSessionIDUniqueAtt, customDataContaierHolder).
                         CustomDataContainer);
                }

                return customDataContainer;
            }
            set
            {
                // Setting null still stores a holder, so the next get finds a null container and
                // creates a fresh, empty one.
                CustomDataContainerHolder customDataContaierHolder = new CustomDataContainerHolder(value);
                SetSessionData(ObjectWriterCustomDataSessionIDUniqueAtt, customDataContaierHolder);
            }
        }

        string ObjectWriterCustomDataSessionIDUniqueAtt
        {
            get
            {
                // Has no value on a first request until OnLoad assigns it; ViewState then carries
                // it across postbacks.
                return (string)ViewState["CustomDataSessionIDUniqueAtt"];
            }
            set
            {
                ViewState["CustomDataSessionIDUniqueAtt"] = value;
            }
        }

        /// <summary>
        /// Get Custom Data Attributte for ObjectWriter
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override ICustomData GetCustomDataAtt(string key)
        {
            // An unknown key gives null rather than an exception.
            if (CustomDataContainerAtt.ContainsKey(key))
                return CustomDataContainerAtt[key];
            else
                return null;
        }

        /// <summary>
        /// Set Custom Data Attributte for ObjectWriter
        /// </summary>
        /// <param name="key"></param>
        /// <param name="customData"></param>
        /// <returns></returns>
        public override ICustomData SetCustomDataAtt(string key, ICustomData customData)
        {
            // Replaces the entry for an existing key or adds a new one; either way the given
            // customData is returned.
            if (CustomDataContainerAtt.ContainsKey(key))
                return CustomDataContainerAtt[key] = customData;
            else
            {
                CustomDataContainerAtt.Add(key, customData);
                return customData;
            }
        }
        #endregion

        public Guid ObjectIDAtt
        {
            get
            {
                return this.objectIDAtt;
            }
        }

        public Guid ObjectTypeIDAtt
        {
            get
            {
                return this.objectTypeIDAtt;
            }
        }

        public Guid ObjectSessionIDAtt
        {
            get
            {
                // ViewState holds the boxed Guid, and the nullable cast turns a missing entry into
                // Guid.Empty, which this class treats as no open attached session.
                return (Guid?)ViewState["ObjectWriterSessionIDAtt"] ?? Guid.Empty;
            }
            set
            {
                ViewState["ObjectWriterSessionIDAtt"] = value;
            }
        }

        public override SPSObject AttachedObject
        {
            // Returns the attached object for this request, not the main SpsObject.
            get
            {
                return this.spsObjectAtt;
            }
        }
    }
}
