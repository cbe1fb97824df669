/*
 * Handles activities in state 203 or 10014 whose ReminderDate has passed. All of them are
 * reactivated through ICommonActivityService, and only those with NotifyResponsible = 1 also get
 * the reminder-date-reached compliance event.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JetBrains.Annotations;
using Valnonex.Common;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;

#endregion

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	internal class ReminderDateCondition : BaseEscalationCondition
	{
		private const string _columns = "T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID] AS ObjectID, ReminderDate, NotifyResponsible";

		private static readonly String _whereCondition =
			$@"T(SPSCommonClassBase).State IN (203, 10014)
	AND ReminderDate IS NOT NULL AND ReminderDate < GETDATE()
	AND {AsqlHelper.BuildInCondition("T(SPSCommonClassBase).TypeID", EscalationHelper.ActivityTypeIDs)}";

		[NotNull]
		private ICommonActivityService _activityService;

		[NotNull]
		private IComplianceRuleRaise _complianceRuleRaise;

		/// <summary>
		/// The compliance raiser may be null; Execute then still reactivates the activities but
		/// raises no event.
		/// </summary>
		public ReminderDateCondition([NotNull] ICommonActivityService activityService,
		                             [CanBeNull] IComplianceRuleRaise complianceRuleTrigger)
		{
			_activityService = activityService;
			_complianceRuleRaise = complianceRuleTrigger;
		}

		/// <summary>
		/// Each row yields a type ID, an object ID and a descriptor that is null unless
		/// NotifyResponsible equals 1, so a null column counts as not notifying.
		/// </summary>
		public override void Execute()
		{
			(IReadOnlyList<Guid> typeIDs, IReadOnlyList<Guid> ticketIDs, IReadOnlyList<ObjectDescriptor> objectDescriptors) =
				BaseEscalationCondition.LoadData(_columns,
				                                 _whereCondition,
				                                 row => (TypeID: row.Field<Guid>("TypeID"), ObjectID: row.Field<Guid>("ObjectID"), ReminderDate: row.Field<DateTime>("ReminderDate"), NotifyResponsible: row.Field<Int32?>("NotifyResponsible") == 1))
				.Where(r => (r.ReminderDate < DateTime.UtcNow))
				.Split(res => (res.TypeID,
				       res.ObjectID,
				       res.NotifyResponsible
				           ? new ObjectDescriptor(res.ObjectID, res.TypeID)
				           : null));

			// Reactivation covers every matched row regardless of NotifyResponsible. The type IDs
			// and object IDs are passed as two arrays taken from the same rows.
			if(typeIDs.Count > 0)
				_activityService.ReactivateActivities(typeIDs.ToArray(), ticketIDs.ToArray());

			// Null descriptors from non-notifying rows are removed so the event names only objects
			// to be notified; for example, flags 1, 0, 1 leave two descriptors.
			objectDescriptors = objectDescriptors.Where(od => (od != null)).ToArray();

			if(objectDescriptors.Count > 0)
			{
				_complianceRuleRaise?.RaiseCoruEvent(SVMConst.CR_Ticket_ReminderDate_Reached, objectDescriptors);
			}
		}
	}
}
