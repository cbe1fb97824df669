/*
 * Holds the shared lifecycle logic for activity objects: setting defaults on creation, moving the
 * state through close, reopen, pause, accept, take-over and edit, toggling the unread flag,
 * forwarding, linking configuration items and computing a business impact. Writes go one of two
 * ways. Some operations hand column/value triples straight to DataHelper.UpdateProperties by type
 * and object id. Others load an ObjectRequest through GetObjectRequestForOperation, edit the
 * loaded SPSObject rows and call Update. State values come from the virtual GetActionStateValue
 * and ValidateState, so subclasses can remap states, while SetState also runs unpause handling
 * before a state is overwritten.
 */
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.ServiceManager.Common.DataContracts;
using System.Data;
using talnerex.ServiceManager.BizLogic.Utility;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Subclasses supply TypeId and may override the virtual operations; each instance is bound to
    /// one object id and one activity category.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class ActivityBase
    {
        /* ------------------------ Properties ------------------------ */

        public ActivityObjectType ActivityObjectType { get; }

        /// <summary>
        /// Set once by the constructor; the protected setter lets subclasses rebind the instance to
        /// another object before calling the operations.
        /// </summary>
        public Guid ObjectId { get; protected set; }

        /// <summary>
        /// When true, OnCreate leaves the Creator column as it is; only subclasses can set it.
        /// </summary>
        public bool SkipSettingOwner { get; protected set; }

        protected Guid CurrentUser
        {
            get
            {
                // Read on every access rather than cached, so it reflects the principal of the
                // current call; OnCreate treats Guid.Empty as no known user.
                var identity = SpsPrincipal.Current.InteractivePrincipal.Identity;
                return identity.UserFragmentID;
            }
        }

        /// <summary>
        /// Used for every load and update below and to choose the base table in
        /// GetActivityBaseClass.
        /// </summary>
        public abstract Guid TypeId { get; }

        /* ------------------------ Events ------------------------ */

        public event EventHandler<ModifyingDataObjectEventArgs> ModifyingDataObjectEvent;

        /* ------------------------ Methods ------------------------ */

        protected void FireModifyingDataObjectEvent(SPSObject spsObject) =>
            this.ModifyingDataObjectEvent?.Invoke(this, new ModifyingDataObjectEventArgs(spsObject));

        /// <summary>
        /// With no subscribers the null-conditional call does nothing; within this class the event
        /// is raised only from ChangeStatus.
        /// </summary>
        protected void FireModifyingDataObjectEvent(SPSFragment spsFragment) =>
            this.ModifyingDataObjectEvent?.Invoke(this, new ModifyingDataObjectEventArgs(spsFragment));

        /// <summary>
        /// Undefined is not Change, Incident or Problem, so CalculateImpact returns baseImpact
        /// unchanged for instances built this way.
        /// </summary>
        protected ActivityBase(Guid objectId) : this(objectId, ActivityObjectType.Undefined) { }

        protected ActivityBase(Guid objectId, ActivityObjectType activityType)
        {
            this.ObjectId = objectId;
            this.ActivityObjectType = activityType;
        }

        /// <summary>
        /// Only fills columns that are still DBNull, so values the caller set beforehand win; by
        /// default the CreateActivity action falls through to the New state.
        /// </summary>
        public virtual void OnCreate(SPSObject spsObject)
        {
            //set default values
            if (spsObject["SpsCommonClassBase"]["State"] == DBNull.Value)
            {
                this.SetState(spsObject, this.GetActionStateValue(ActivityAction.CreateActivity));
            }

            // Approval tasks and change approvals keep CreatedDate and Creator in their own base
            // table; every other type uses SPSActivityClassBase.
            string activityBase = GetActivityBaseClass(spsObject.TypeID);

            // set additional default values
            DataRow dataRow = spsObject[activityBase];
            if (dataRow["CreatedDate"] is DBNull)
            {
                dataRow["CreatedDate"] = DateTime.UtcNow;
            }

            // All three conditions must hold, e.g. an anonymous caller (Guid.Empty) leaves Creator
            // empty rather than writing an empty id.
            if (!this.SkipSettingOwner && dataRow["Creator"] is DBNull && this.CurrentUser != Guid.Empty)
            {
                dataRow["Creator"] = this.CurrentUser;
            }
        }

        /// <summary>
        /// Builds an object of TypeId with ObjectId and applies the creation defaults; this method
        /// itself calls no Update.
        /// </summary>
        public SPSObject CreateNew()
        {
            var objectRequest = ObjectRequest.CreateObject(this.TypeId, this.ObjectId);
            this.OnCreate(objectRequest);

            return objectRequest;
        }

        /// <summary>
        /// Writes ClosedDate and the Close state directly without loading the object, so SetState's
        /// unpause handling, ValidateState and ModifyingDataObjectEvent are not involved.
        /// </summary>
        public virtual void Close()
        {
            object[] properties = {
                new object[] { "SPSActivityClassBase", "ClosedDate", DateTime.UtcNow },
                new object[] { "SPSCommonClassBase", "State", this.GetActionStateValue(ActivityAction.Close) }
            };

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties);
        }

        /// <summary>
        /// Unlike Close, goes through ChangeStatus, so the object is loaded, SetState runs and
        /// handlers are notified; by default Reopen maps to New.
        /// </summary>
        public virtual void Reopen() => this.ChangeStatus(this.GetActionStateValue(ActivityAction.Reopen));

        /// <summary>
        /// Loads only the listed columns plus the mandatory ones, then writes Paused directly
        /// instead of through SetState, so ValidateState is not applied.
        /// </summary>
        public virtual void Pause(PauseTicketsInfo info)
        {
            ObjectRequest objectRequest = this.GetObjectRequestForOperation(new string[][]
            {
                new string[] { "SPSCommonClassBase", "State" },
                new string[] { "SPSCommonClassBase", "Reason" },
                new string[] { "SPSActivityClassBase", "ReminderDate" },
                new string[] { "SPSActivityClassBase", "Recipient" }
            });

            objectRequest.Load();

            SPSObject objActivity = objectRequest.SpsObject;

            // set paused status
            objActivity["SPSCommonClassBase"]["State"] = (int)ActivityState.Paused;
            objActivity["SPSCommonClassBase"]["Reason"] = info.Reason;
            // DateTime.MinValue means no reminder was given, and an existing ReminderDate is then
            // kept.
            if (info.ReminderDate != DateTime.MinValue)
            {
                objActivity["SPSActivityClassBase"]["ReminderDate"] = info.ReminderDate;
            }
            // DBNull or a non-Guid value parses to Guid.Empty here, so the pausing user becomes
            // recipient only when none is assigned.
            if (ConvertHelper.ParseGuid(objActivity["SPSActivityClassBase"]["Recipient"], Guid.Empty) == Guid.Empty)
            {
                // set recipient if empty
                objActivity["SPSActivityClassBase"]["Recipient"] = this.CurrentUser;
            }

            // save it
            objActivity.Update();
        }

        /// <summary>
        /// Assigns the activity to the calling user, stamps AcceptedDate in UTC and uses the Accept
        /// mapping (Accepted by default).
        /// </summary>
        public virtual void Accept()
        {
            object[] properties = {
                new object[] { "SPSActivityClassBase", "Recipient", this.CurrentUser },
                new object[] { "SPSActivityClassBase", "AcceptedDate", DateTime.UtcNow },
                new object[] { "SPSCommonClassBase", "State", this.GetActionStateValue(ActivityAction.Accept) }
            };

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties);
        }

        /// <summary>
        /// Same columns as Accept, but the state is fixed to InProcess regardless of any overridden
        /// mapping, and a journal entry is added afterwards.
        /// </summary>
        public virtual void TakeOver()
        {
            object[] properties = {
                new object[] { "SPSActivityClassBase", "Recipient", this.CurrentUser },
                new object[] { "SPSActivityClassBase", "AcceptedDate", DateTime.UtcNow },
                new object[] { "SPSCommonClassBase", "State", (int)ActivityState.InProcess }
            };

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties);

            // add a InProcess journal entry
            var journalEntry = new JournalEntry(this.ObjectId, this.TypeId, JournalEntryAction.InProgressModifiedInBizlogic)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
            };
            // The journal entry is written after the property update, so it is recorded only if
            // the update call returns without throwing.
            JournalManager.AddJournalEntry(journalEntry);
        }

        /// <summary>
        /// Sets the flag to 1 and records who triggered it and when; MarkAsRead below clears only
        /// the flag and keeps the trigger user and date.
        /// </summary>
        public virtual void MarkAsUnread()
        {
            object[] properties = {
                new object[] { "SPSActivityClassBase", "NewInformationReceived", 1 },
                new object[] { "SPSActivityClassBase", "LatestNIRTriggerUser", this.CurrentUser },
                new object[] { "SPSActivityClassBase", "LatestNIRTriggerDate", DateTime.UtcNow }
            };

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties);
        }

        public virtual void MarkAsRead()
        {
            object[] properties = { new object[] { "SPSActivityClassBase", "NewInformationReceived", 0 } };

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties);
        }

        /// <summary>
        /// Only the first two values of the deconstruction are used. With neither set, an empty
        /// array is passed to UpdateProperties.
        /// </summary>
        public virtual void Forward(ForwardActivityData forwardData)
        {
            (Guid? actorId, Guid? recipientId, _, _) = forwardData;

            List<object> properties = new();
            string activityBase = GetActivityBaseClass(this.TypeId);
            if (actorId.HasValue)
            {
                // Forwarding to a role clears the personal Recipient; if a recipient id is also
                // given, its entry is appended after the clearing entry, e.g. actor A and
                // recipient R give RecipientRole=A, Recipient=DBNull, Recipient=R in that order.
                properties.Add(new object[] { activityBase, "RecipientRole", actorId.Value });
                properties.Add(new object[] { activityBase, "Recipient", DBNull.Value });
            }

            if (recipientId.HasValue)
            {
                properties.Add(new object[] { activityBase, "Recipient", recipientId.Value });
            }

            DataHelper.UpdateProperties(this.TypeId, this.ObjectId, properties.ToArray());
       }

        /// <summary>
        /// Loads the reminder, recipient and accepted date, keeps an existing AcceptedDate, moves
        /// to the StartWork state (InProcess by default) and assigns the current user.
        /// </summary>
        public virtual void Edit()
        {
            ObjectRequest objectRequest = this.GetObjectRequestForOperation(new string[][]
            {
                new string[] { "SPSActivityClassBase", "ReminderDate" },
                new string[] { "SPSActivityClassBase", "Recipient" },
                new string[] { "SPSActivityClassBase", "AcceptedDate" }
            });

            objectRequest.Load();

            SPSObject objActivity = objectRequest.SpsObject;

            // set AcceptedDate if empty the current time is set
            if (objActivity["SPSActivityClassBase"]["AcceptedDate"] is not DateTime)
            {
                objActivity["SPSActivityClassBase"]["AcceptedDate"] = DateTime.UtcNow;
            }

            // set new state and recipient
            this.SetState(objActivity, this.GetActionStateValue(ActivityAction.StartWork));
            objActivity["SPSActivityClassBase"]["Recipient"] = this.CurrentUser;

            // save it
            objActivity.Update();
        }

        public virtual void Postback(string comments, string commentsHtml)
        {
            // Clearing Recipient returns the activity to its role queue, if one is set, without
            // changing the state.
            DataHelper.UpdateProperty(this.TypeId, this.ObjectId, "SPSActivityClassBase", "Recipient", DBNull.Value);
        }

        public virtual void SendEmail(EmailInfo info)
        {
       }

        /// <summary>
        /// Loads all columns of SPSActivityClassBase, adds one reference per id and saves once at
        /// the end; an empty array still leads to one Update call.
        /// </summary>
        public virtual void AddConfigurationItem(Guid[] objectIds, Guid objectTypeId)
        {
            ObjectRequest objReq = new ObjectRequest(this.TypeId, this.ObjectId, FragmentSelectOption.List);
            FragmentRequestBase fragActivityClassBase = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.All, null);
            objReq.FragmentRequestList.Add(fragActivityClassBase);

            objReq.Load();

            foreach (Guid objectId in objectIds)
            {
                objReq.SpsObject.AddRef("SPSActivityClassBase", "ConfigurationItems", objectId);
            }

            objReq.SpsObject.Update();
        }

        /// <summary>
        /// Returns the highest BusinessImpact among the given and linked assets and services, never
        /// lower than baseImpact. Example: baseImpact 2 and asset impacts 1 and 3 give 3; with no
        /// impacts found it gives 2.
        /// </summary>
        public int CalculateImpact(int baseImpact, ICollection<Guid> assets, ICollection<Guid> services,
            ICollection<Guid> linkedAssets, ICollection<Guid> linkedServices)
        {
            ActivityObjectType[] allowedObjectType = { ActivityObjectType.Change, ActivityObjectType.Incident, ActivityObjectType.Problem };
            // Other categories skip every query and return the input.
            if (!allowedObjectType.Contains(this.ActivityObjectType)) return baseImpact;

            List<int> impactValues = new List<int>();
            List<Guid> allAssets = new List<Guid>();
            List<Guid> allServices = new List<Guid>();

            if (assets != null)
                allAssets.AddRange(assets);

            if (services != null)
                allServices.AddRange(services);
            
            if (linkedServices != null)
            {
                allServices.AddRange(linkedServices);
            }

            // Linked asset ids are kept only if a matching asset row exists, so ids of deleted or
            // non-asset objects drop out here.
            if (linkedAssets != null && linkedAssets.Count > 0)
            {
                var notEmptyIds = linkedAssets.Where(id => id != Guid.Empty);
                var assetRequest = new FragmentRequestBase("SPSAssetClassBase", ColumnSelectOption.List, "ID")
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    Where = @"T(SpsCommonClassBase).[Expression-ObjectID] = [Expression-ObjectID] AND (" + AsqlHelper.BuildInCondition("T(SpsCommonClassBase).[ID]", notEmptyIds) + ")"
                };
                assetRequest.Load();
                var idList = assetRequest.DataSet.Tables[assetRequest.SelectTableName].AsEnumerable().Select(id => id.Field<Guid>("ID"));
                allAssets.AddRange(idList);
            }

            // Reading ID checks that the activity exists in storage; if no Guid comes back, the
            // ticket's own services and configuration items are not queried.
            var activityId = ObjectReader.GetValue(this.TypeId, this.ObjectId, "ID");
            if (activityId is Guid)
            {
                // Only a null collection triggers this lookup; an empty collection means the
                // caller supplied the links and none exist.
                if (linkedServices == null)
                {
                    //get all services from the ticket regardless of if it is independent from the assets or not
                    //this logic avoids changing the query used in the reader fragments
                    var serviceIdRequest = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.List, "Services.T(SPSArticleClassBase).ID AS ServiceId")
                    {
                        SuppressSecurityColumns = true,
                        SuppressTypeIDHelperColumn = true,
                        Where = $@"	[Expression-ObjectID] = '{this.ObjectId}'
	AND (	UsedInTypeSVMChangeRequestType IS NOT NULL
			OR	UsedInTypeSPSActivityTypeIncident IS NOT NULL
			OR	UsedInTypeSPSActivityTypeGroupTicket IS NOT NULL
	)
	AND Services.=T(SPSArticleClassBase).ID IS NOT NULL"
                    };

                    // The query is limited to rows used in change request, incident or group
                    // ticket types and excludes rows without a service.
                    serviceIdRequest.Load();

                    var serviceIds = serviceIdRequest.DataSet.Tables[serviceIdRequest.SelectTableName]
                        .AsEnumerable()
                        .Select(r => r.Field<Guid>("ServiceId"))
                        .ToList();

                    allServices.AddRange(serviceIds);
                }

                if (linkedAssets == null)
                {
                    //get all cis from the ticket regardless of if it is independent from the services or not
                    //this logic avoids changing the query used in the reader fragments
                    var assetIdRequest = new FragmentRequestBase("SPSActivityClassBase",  ColumnSelectOption.List, "ConfigurationItems.T(SPSAssetClassBase).ID AS AssetId")
                    {
                        SuppressSecurityColumns = true,
                        SuppressTypeIDHelperColumn = true,
                        Where = $@"	[Expression-ObjectID] = '{this.ObjectId}'
	AND (	UsedInTypeSVMChangeRequestType IS NOT NULL
			OR	UsedInTypeSPSActivityTypeIncident IS NOT NULL
			OR	UsedInTypeSPSActivityTypeGroupTicket IS NOT NULL
	)
	AND ConfigurationItems.=T(SPSAssetClassBase).ID IS NOT NULL"
                    };

                    assetIdRequest.Load();

                    // Rows with a null AssetId are skipped before Field<Guid> reads them.
                    var assetIds = assetIdRequest.DataSet.Tables[assetIdRequest.SelectTableName]
                        .AsEnumerable()
                        .Where(row => !row.IsNull("AssetId"))
                        .Select(row => row.Field<Guid>("AssetId"));

                    allAssets.AddRange(assetIds);
                }
            }

            // Empty ids are dropped and duplicates collapsed so each asset or service is queried
            // once.
            Guid[] assetIdList = allAssets.Where(id => id != Guid.Empty).Distinct().ToArray();
            Guid[] serviceIdList = allServices.Where(id => id != Guid.Empty).Distinct().ToArray();

            // Impact queries run only for non-empty id lists, so no query is built when nothing
            // was collected.
            if (assetIdList.Length != 0)
            {
                FragmentRequestBase assetRequest = new FragmentRequestBase("SPSAssetClassBase", ColumnSelectOption.List, "BusinessImpact")
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    Where = AsqlHelper.BuildInCondition("ID", assetIdList)
                };

                assetRequest.Load();

                impactValues.AddRange(assetRequest.DataSet.Tables[assetRequest.SelectTableName].AsEnumerable().Select(id => id.Field<int>("BusinessImpact")));
            }
            if (serviceIdList.Length != 0)
            {
                // A service matches either by its ID or by its Expression-Object, so both kinds of
                // listed ids contribute impacts.
                FragmentRequestBase serviceRequest = new FragmentRequestBase("SPSArticleClassBase", ColumnSelectOption.List, "BusinessImpact")
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    Where = AsqlHelper.BuildInCondition("ID", serviceIdList) + " OR " + AsqlHelper.BuildInCondition("[Expression-Object]", serviceIdList)
                };
                serviceRequest.Load();

                var serviceImpactValues = serviceRequest.DataSet.Tables[serviceRequest.SelectTableName].AsEnumerable().Select(row => row.Field<int>("BusinessImpact"));
                impactValues.AddRange(serviceImpactValues);
            }
            // -1 stands for no impact found, so Math.Max falls back to baseImpact, e.g. Max(2, -1)
            // = 2.
            return Math.Max(baseImpact, impactValues.Count > 0 ? impactValues.Max() : -1);
        }

        /// <summary>
        /// Copies extra values into SPSActivityClassBase only for columns that exist and are still
        /// DBNull; unknown names are ignored and existing values are not overwritten.
        /// </summary>
        internal static void ApplyExtraProperties(SPSObject objActivity, PropertyValue[] extraProperties)
        {
            if (extraProperties == null)
                return;

            DataTable dataTable = objActivity.ObjectDataSet.Tables["SPSActivityClassBase"];

            foreach (PropertyValue propertyValue in extraProperties)
            {
                if (dataTable.Columns.Contains(propertyValue.Name))
                {
                    if (objActivity["SPSActivityClassBase"][propertyValue.Name] is DBNull)
                        objActivity["SPSActivityClassBase"][propertyValue.Name] = propertyValue.Value;
                }
            }
        }

        /// <summary>
        /// Passing null loads only the mandatory columns, which include State. The order matters:
        /// handlers of the event see the new state before Update saves it.
        /// </summary>
        protected void ChangeStatus(int state)
        {
            ObjectRequest objectRequest = this.GetObjectRequestForOperation(null); // the data is just enough for a SetState call

            objectRequest.Load();

            this.SetState(objectRequest.SpsObject, state);
            this.FireModifyingDataObjectEvent(objectRequest.SpsObject);

            objectRequest.SpsObject.Update();
        }

        /// <summary>
        /// Default action-to-state mapping; actions not listed, such as CreateActivity and Reopen,
        /// map to New. Overrides change the states used by OnCreate, Close, Reopen, Accept and
        /// Edit.
        /// </summary>
        protected virtual int GetActionStateValue(ActivityAction action)
        {
            switch (action)
            {
                case ActivityAction.Close:
                case ActivityAction.CloseTicketByWizard:
                case ActivityAction.CloseTicketSilent:
                    return (int)ActivityState.Closed;

                case ActivityAction.Accept:
                case ActivityAction.RejectBecauseRecipientHasChanged:
                    return (int)ActivityState.Accepted;

                case ActivityAction.StartWork:
                case ActivityAction.PostBack:
                    return (int)ActivityState.InProcess;

                case ActivityAction.Pause:
                    return (int)ActivityState.Paused;

                case ActivityAction.ApproveChange:
                    return (int)ActivityState.Approved;
            }

            return (int)ActivityState.New;
        }

        /// <summary>
        /// Hook for subclasses to adjust a requested state before SetState stores it; here the
        /// value passes through unchanged.
        /// </summary>
        protected virtual int ValidateState(int state) => state;

        protected void SetState(SPSObject spsObject, int state)
        {
            DataRow dataRow = spsObject["SPSCommonClassBase"];

            // The check runs only when State already holds an int, so new objects with DBNull skip
            // it; a Paused or Approved ticket of a matching type is unpaused before its state is
            // replaced.
            if (dataRow["State"] is int currentState &&
                (currentState == this.GetActionStateValue(ActivityAction.Pause) || currentState == this.GetActionStateValue(ActivityAction.ApproveChange)))
            {
                // special handling of a paused ticket needed
                if (ActivityCommon.CheckTicketType(spsObject.TypeID))
                {
                    ActivityCommon.UnPauseTicket(spsObject);
                }
            }

            dataRow["State"] = this.ValidateState(state);
        }

        protected ObjectRequest GetObjectRequestForOperation(params string[][] data) => GetObjectRequestForOperation(this.TypeId, this.ObjectId, data);

        /// <summary>
        /// The mandatory columns are always appended after the caller's, so every request built
        /// here loads State and the unit-of-work fields alongside any requested data.
        /// </summary>
        internal static ObjectRequest GetObjectRequestForOperation(Guid typeId, Guid objectId, params string[][] data)
        {
            // get following parameters to send an email
            string[][] mandatoryData =
            {
                new string[] { "SPSCommonClassBase", "State" },
                new string[] { "SPSActivityClassUnitOfWork", "Creator" },
                new string[] { "SPSActivityClassUnitOfWork", "CreatedDate" },
                new string[] { "SPSActivityClassUnitOfWork", "ActivityAction" },
                new string[] { "SPSActivityClassUnitOfWork", "SolutionParams" }
            };

            return DataHelper.GetObjectRequest(typeId, objectId, MergeArrays(data, mandatoryData));
        }

        /// <summary>
        /// A null first array counts as empty, e.g. null plus five entries gives those five, and
        /// ["a"] plus ["b"] gives ["a","b"] in that order.
        /// </summary>
        internal static T[] MergeArrays<T>(T[] data, T[] appendedArray) => (data ?? Array.Empty<T>()).Concat(appendedArray).ToArray();

        /// <summary>
        /// Maps the two approval types to their own base tables; every other type, including
        /// Guid.Empty, gets SPSActivityClassBase.
        /// </summary>
        protected static string GetActivityBaseClass(Guid typeId)
        {
            if (typeId == SVMConst.ApprovalTaskTypeId)
                return "SVCApprovalTaskClassBase";
            return typeId == SVMConst.ChangeApprovalTypeId ? "SVMChangeApprovalClassBase" : "SPSActivityClassBase";
        }
    }
}
