using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Common.Html;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.SchemaBizLogic;
using talnerex.ServiceManager.BizLogic.Utility;
using TemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.TemplateInfo;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Common base of the ticket-like activities (ticket, incident, service request): the
    /// operations these share are those of ActivityCommon; creating one fills the incident class
    /// (entry channel, assets, quick call) on top of the common properties.
    /// </summary>
    public abstract partial class ActivityTicketCommon : ActivityCommon
    {
        private const string _incidentClassName = "SPSActivityClassIncident";

        protected ActivityTicketCommon(Guid objectId, ActivityObjectType activityType)
            : base(objectId, activityType)
        { }

        /// <summary>
        /// The quick call template of the ticket.
        /// </summary>
        protected override TemplateInfo GetTemplateInfo(Guid templateID) =>
            GetTemplateInfo<TemplateInfo>(templateID, "SPSQuickCallClassBase", new Dictionary<string, string>());

        /// <summary>
        /// Creates the ticket. A missing object id is generated; the subject is mandatory.
        /// Null asset values of an incident info are left out, Guid.Empty ones too. The creation
        /// gets a journal entry (with the description) unless it is a Register action.
        /// </summary>
        public void Create(TicketActivityInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (info.ObjectID == Guid.Empty)
                info.ObjectID = Guid.NewGuid();

            SPSObject spsObject = ObjectBroker.CreateObject(TypeId, info.ObjectID);
            FillCommonProperties(info, spsObject);
            if (string.IsNullOrEmpty(info.Subject))
                throw new ArgumentException("Subject is a mandatory for a Ticket");

            DataTable incidentTable = spsObject.ObjectDataSet.Tables[_incidentClassName];
            if (incidentTable != null && incidentTable.Rows.Count > 0)
            {
                DataRow incidentRow = incidentTable.Rows[0];
                incidentRow["EntryBy"] = (int)(info.EntryBy ?? (info.ActivityAction == ActivityAction.CreateFromSSP ? IncidentEntry.SSP : IncidentEntry.Recipient));
                if (info.Template != Guid.Empty)
                    incidentRow["QuickCall"] = info.Template;
                if (info is IncidentInfo incident)
                {
                    if (incident.Asset.GetValueOrDefault() != Guid.Empty)
                        incidentRow["Asset"] = incident.Asset.Value;
                    if (incident.AffectedAsset.GetValueOrDefault() != Guid.Empty)
                        incidentRow["AssetAffected"] = incident.AffectedAsset.Value;
                    if (incident.AffectedService.GetValueOrDefault() != Guid.Empty)
                        incidentRow["ServiceAffected"] = incident.AffectedService.Value;
                    if (!string.IsNullOrEmpty(incident.UserReachableAt))
                        incidentRow["UserReachableAt"] = incident.UserReachableAt;
                }
            }

            if (info.ActivityAction == ActivityAction.Register || info.SkipSettingOwner)
                SkipSettingOwner = true;

            ObjectId = spsObject.ObjectID;
            OnCreate(spsObject);
            SetEscalationPoints(spsObject, EscalationPointCalculations.Sla);
            FireModifyingDataObjectEvent(spsObject);
            spsObject.Update();

            if (info.ActivityAction != ActivityAction.Register)
            {
                JournalManager.AddJournalEntry(new JournalEntry(ObjectId, TypeId, (int)info.ActivityAction)
                {
                    Comments = info.DescriptionHTML,
                    Creator = GetTicketCreator(info)
                });
            }
        }

        /// <summary>
        /// The user's rating of the ticket, kept by the rating service.
        /// </summary>
        public void Rate(int rate, string comments) =>
            new RatingService().Rate(ObjectBroker.GetObject(TypeId, ObjectId), rate, comments);

        /// <summary>
        /// Marks the ticket solved (awaiting the user's confirmation) instead of closing it: the
        /// solved state, reason, error type, category and solution are written and journaled; the
        /// related tickets and waiting workflows are left as they are.
        /// </summary>
        public void Resolve(TicketCloseInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            SPSObject o = GetObjectWithSolutions(TypeId, ObjectId, new[]
            {
                new[] { SVMConst.CLASS_SPSCommonClassBase, SVMConst.PROP_Reason },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Category }
            }, true);

            string solutionHtml = !string.IsNullOrEmpty(info.SolutionHTML) ? info.SolutionHTML
                : !string.IsNullOrEmpty(info.SolutionText) ? HtmlConverter.ConvertPlainTextToHtml(info.SolutionText)
                : info.Comments;
            DataRow row = o[SVMConst.CLASS_SPSActivityClassBase];
            SetState(o, (int)ActivityState.Solved);
            o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_Reason] = info.ClosingReason;
            row[SVMConst.PROP_ErrorType] = info.ErrorType;
            if (info.TicketCategory != Guid.Empty)
                row[SVMConst.PROP_Category] = info.TicketCategory;
            if (!string.IsNullOrEmpty(solutionHtml))
            {
                row[SVMConst.PROP_SolutionHTML] = solutionHtml;
                row[SVMConst.PROP_Solution] = !string.IsNullOrEmpty(info.SolutionText) ? info.SolutionText : HtmlConverter.ConvertHtmlToPlainText(solutionHtml);
            }

            FireModifyingDataObjectEvent(o);
            o.Update();

            JournalManager.AddJournalEntry(new JournalEntry(ObjectId, TypeId, info.ActivityAction != 0 ? info.ActivityAction : (int)ActivityAction.Closed)
            {
                Creator = CurrentUser,
                Comments = solutionHtml
            });
        }

        /// <summary>
        /// Turns the ticket into one of the target type (e.g. incident into service request); the
        /// data moves along, the queued compliance rule events follow the new type, and with
        /// <paramref name="raiseCoRuTypeInsertEvent"/> the object counts as newly inserted in it.
        /// </summary>
        public void Transmute(string targetTypeName, bool raiseCoRuTypeInsertEvent)
        {
            Guid targetTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName(targetTypeName);
            new ObjectTransmute(TypeId).Transmute(targetTypeId, ObjectId, AllowDataLoss.Allow);
            ComplianseRuleHelper.TransformCoRuEventData(ObjectId, TypeId, targetTypeId);
            if (raiseCoRuTypeInsertEvent)
                ComplianseRuleHelper.RegisterTypeInsertEvent(targetTypeId, ObjectId, CurrentUser, new Guid[0]);
        }
    }
}
