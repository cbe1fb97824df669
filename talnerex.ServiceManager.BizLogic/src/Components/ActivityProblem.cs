/*
 * Handles problem tickets: creating them, closing them together with the incidents they cover, and
 * choosing which related tickets are closed automatically. Close stores the caller's options in
 * instance fields, then calls CloseTicket and clears most of the fields again. Three overrides
 * read those fields: CloseRelatedTicket fills a related incident's close values from the problem's
 * close info; GetRelatedTicketObject passes the mail setting on; GetAutoClosedTickets decides
 * whether related incidents are queried at all. Outside Close the fields are null, and each
 * override falls back to its default.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.Common;
using ObjectDescriptor = talnerex.SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor;
using Valnonex.Common;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using talnerex.SPS.DataLayer;
using Valnonex.Contracts.Platform;
using talnerex.ServiceManager.Common.DataContracts;
namespace talnerex.ServiceManager.BizLogic.Components
{
    public class ActivityProblem : ActivityCommon
    {
        #region fields

        /// <summary>
        /// Null means the caller gave no value, so the overrides keep their default behaviour.
        /// </summary>
        private bool? _emailToIncidentsUsers;
        /// <summary>
        /// Null makes GetAutoClosedTickets rely on each problem's stored CloseRelatedIncidents
        /// flag, true closes every related incident, and false closes none.
        /// </summary>
        private bool? _closeRelatedIncidents;
        private bool _retireAnnouncement;
        private ProblemCloseInfo _closingInfo;

        #endregion

        public ActivityProblem(Guid objectId)
            : base(objectId, ActivityObjectType.Problem)
        { }

        public override Guid TypeId => SVMConst.ProblemTypeId;

        /// <summary>
        /// Closes problem
        /// </summary>
        /// <param name="info"></param>
        public void Close(ProblemCloseInfo info)
        {
            // Set before CloseTicket so that the overrides it reaches can read the caller's close
            // options.
            _closingInfo = info;
            _emailToIncidentsUsers = info.SendMailToIncidentsUsers;
            _closeRelatedIncidents = info.CloseRelatedIncidents;
            _retireAnnouncement = info.RetireAnnouncement;
            this.CloseTicket(info, info.IncidentsClosingReason);
            // Cleared after closing so that later calls on this instance fall back to the default
            // behaviour.
            _emailToIncidentsUsers = null;
            _closeRelatedIncidents = null;
            _closingInfo = null;
        }

        /// <summary>
        /// Closes related ticket
        /// </summary>
        /// <param name="ticket">Related ticket</param>
        /// <param name="closeInfo">Close information</param>
        protected override void CloseRelatedTicket(ActivityCommon ticket, TicketCloseInfo closeInfo)
        {
            // With no Close in progress the close info is passed through unchanged.
            if (_closingInfo != null)
            {
                // Only incident and service request types receive the problem's incident values.
                if ((ticket.TypeId == SVMConst.IncidentTypeId) || (ticket.TypeId == SVMConst.ServiceRequestTypeId))
                {
                    if (closeInfo is IncidentCloseInfo)
                    {
                        var inci = closeInfo as IncidentCloseInfo;
                        // Affected asset and service are taken from the problem only where the
                        // incident left them empty, while CausedByTickets is always overwritten.
                        inci.AffectedAsset = (inci.AffectedAsset == (Guid.Empty)) ? _closingInfo.IncidentAffectedAsset : inci.AffectedAsset;
                        inci.AffectedService = (inci.AffectedService == (Guid.Empty)) ? _closingInfo.IncidentAffectedService : inci.AffectedService;
                        inci.CausedByTickets = _closingInfo.IncidentsCausedByTickets;
                    }
                    // Availability, category and error type are overwritten without checking the
                    // values the incident already holds.
                    closeInfo.ServicesAvailability = _closingInfo.IncidentsServicesAvailability;
                    closeInfo.AssetsAvailability = _closingInfo.IncidentsAssetsAvailability;
                    closeInfo.TicketCategory = _closingInfo.IncidentsCategory;
                    closeInfo.ErrorType = _closingInfo.IncidentsErrorType;
                }
            }

            base.CloseRelatedTicket(ticket, closeInfo);
        }

        /// <summary>
        /// Creates a new problem
        /// </summary>
        /// <param name="info"></param>
        public ActivityProblem CreateProblem(ProblemInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // An empty ObjectID is replaced with a new Guid, and that Guid is also written back
            // into the caller's info.
            if (info.ObjectID == Guid.Empty)
            {
                info.ObjectID = Guid.NewGuid();
            }

            SPSObject spsObject = ObjectBroker.CreateObject(SVMConst.ProblemTypeId, info.ObjectID);
            var problemRow = spsObject["SPSActivityClassGroupTicket"];

            FillCommonProperties(info, spsObject);

            // Checked after the object is created in memory but before spsObject.Update, so a
            // missing subject throws before anything is stored.
            if (string.IsNullOrEmpty(info.Subject))
            {
                throw new ArgumentException("Subject is a mandatory for a Problem");
            }
            problemRow["EntryBy"] = info.EntryBy;

            // SkipSettingOwner is only ever turned on here and never reset to false.
            if (info.ActivityAction == ActivityAction.CreatedFromAnnouncement || info.SkipSettingOwner)
            {
                this.SkipSettingOwner = true;
            }
            // Set before OnCreate and before the journal entry, because both use this.ObjectId.
            this.ObjectId = spsObject.ObjectID;
            this.OnCreate(spsObject);

            FireModifyingDataObjectEvent(spsObject);
            spsObject.Update();
            // Problems created from an announcement are stored without a journal entry; every
            // other create logs the action with SolutionHTML as the comment.
            if (info.ActivityAction != ActivityAction.CreatedFromAnnouncement)
            {
                var journalEntry = new JournalEntry(this.ObjectId, SVMConst.ProblemTypeId, (int)info.ActivityAction)
                {
                    Comments = info.SolutionHTML,
                    Creator = GetTicketCreator(info),
                };
                JournalManager.AddJournalEntry(journalEntry);
            }


            return this;
        }
        /// <summary>
        /// Creates a specific ActivityCommon class instance
        /// </summary>
        /// <param name="relatedTicket"></param>
        /// <returns></returns>
        protected override ActivityCommon GetRelatedTicketObject(ObjectDescriptor relatedTicket)
        {
            var ticket = base.GetRelatedTicketObject(relatedTicket);
            // Only during Close with an explicit mail setting; otherwise related tickets keep
            // their own values.
            if (this._emailToIncidentsUsers.HasValue)
            {
                ticket.SendMailToAttachedUsers = this._emailToIncidentsUsers;

                if (ticket is ActivityIncident)
                {
                    (ticket as ActivityIncident).SendMailToInitiator = this._emailToIncidentsUsers;
                }
            }
            return ticket;
        }

        /// <summary>
        /// Finds tickets to autoclose based on given ticket object id
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public override ObjectDescriptor[] GetAutoClosedTickets(ObjectDescriptor ticket)
        {
            // Runs the query when the flag is null or true, and returns an empty array when it is
            // false.
            if (!this._closeRelatedIncidents.HasValue || this._closeRelatedIncidents.Value)
            {
                // The service request clause is added only when that configuration is enabled.
                // Example with it off: "(UsedInTypeSPSActivityTypeIncident IS NOT NULL) AND
                // ParentActivities.[Expression-ObjectID] = '<id>' AND T(SPSCommonClassBase).State
                // <> 204".
                var confRequest = ServiceDeskConfiguration.TicketAndServiceRequestEnabled ?
                    "UsedInTypeSPSActivityTypeServiceRequest IS NOT NULL OR " : "";
                confRequest += "UsedInTypeSPSActivityTypeIncident IS NOT NULL";
                var where = string.Format("({0}) AND ParentActivities.[Expression-ObjectID] = '{1}' AND T(SPSCommonClassBase).State <> {2}",
                    confRequest, ticket.ObjectID, 204);
                // Without an explicit choice, only tickets whose parent problem has
                // CloseRelatedIncidents set to 1 are included.
                if (!this._closeRelatedIncidents.HasValue)
                {
                    where += " AND ParentActivities.CloseRelatedIncidents = 1";
                }
                var tickets = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"),
                    "[Expression-ObjectID] As ObjID, T(SPSCommonClassBase).TypeID As TypeID", where);
                // Each result row becomes a descriptor holding its object id and type id.
                return tickets.Rows.Cast<DataRow>().Select(row => new ObjectDescriptor(row.Field<Guid>("ObjID"), row.Field<Guid>("TypeID"))).ToArray();
            }
            return Array.Empty<ObjectDescriptor>();
        }

        protected override TicketCloseInfo CreateSpecificCloseInfo()
        {
            return new ProblemCloseInfo();
        }

        /// <summary>
        /// Problems have no template lookup, so null is always returned.
        /// </summary>
        protected override TemplateInfo GetTemplateInfo(Guid templateID) => null;

        protected override void ApplyDefaultValues(TaskInfo info)
        {
            base.ApplyDefaultValues(info);
            if (info is ProblemInfo)
            {
                var problem = info as ProblemInfo;
                // A missing EntryBy becomes Announcement for announcement-created problems and
                // User otherwise.
                problem.EntryBy = problem.EntryBy ?? ((info.ActivityAction == ActivityAction.CreatedFromAnnouncement) ? ProblemEntry.Announcement : ProblemEntry.User);
                // A negative priority means none was given, so it is derived from impact and
                // urgency.
                if (info.Priority < 0)
                {
                    info.Priority = ActivityCommon.GetPriorityFromImpactAndUrgency(info.Impact, info.Urgency);
                }
                // A zero state is replaced with 200 as the initial state.
                if (info.State == 0)
                {
                    info.State = 200;
                }
            }
        }
    }
}
