/*
 * Raises the ticket resubmission compliance event for activities whose ProcessUntilDate has passed
 * and whose responsible person is to be notified, then sets ResubmissionDateNotified to 1 for
 * them. The filter requires ResubmissionDateNotified = 0, so an object handled here is not
 * selected again while that flag stays 1.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.ServiceManager.BizLogic.Utility;
using Valnonex.Common;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer;
using talnerex.ServiceManager.Common.DataContracts;

#endregion

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	internal class ProcessUntilDateCondition : BaseEscalationCondition
	{
		private const string _columns = "T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID] AS ObjectID, ProcessUntilDate";

		/// <summary>
		/// Selects rows that have a state outside the three listed values, NotifyResponsible = 1,
		/// no resubmission notification yet, a ProcessUntilDate before the database clock, and a
		/// TypeID among EscalationHelper.ActivityTypeIDs. Being static readonly, the string is
		/// built once for the class.
		/// </summary>
		private static readonly String _whereCondition = String.Format(@"T(SPSCommonClassBase).State NOT IN ({0}, {1}, {2})
	AND NotifyResponsible = 1 AND ResubmissionDateNotified = 0
	AND ProcessUntilDate IS NOT NULL AND ProcessUntilDate < GETDATE()
	AND {3}", 220,
		                                                                            204,
		                                                                            10013,
		                                                                            AsqlHelper.BuildInCondition("T(SPSCommonClassBase).TypeID", EscalationHelper.ActivityTypeIDs));

		private IComplianceRuleRaise _complianceRuleRaise;

		public ProcessUntilDateCondition(IComplianceRuleRaise complianceRuleTrigger)
		{
			_complianceRuleRaise = complianceRuleTrigger;
		}

		/// <summary>
		/// Rows are checked again against DateTime.UtcNow in memory. A row therefore passes only if
		/// its date is past both by the database clock and by UTC now.
		/// </summary>
		public override void Execute()
		{
			(IReadOnlyList<Guid> Ids, IReadOnlyList<ObjectDescriptor> objectDescriptors) =
				BaseEscalationCondition.LoadData(_columns,
				                                 _whereCondition,
				                                 row => (TypeID: row.Field<Guid>("TypeID"), ObjectID: row.Field<Guid>("ObjectID"), ProcessUntilDate: row.Field<DateTime>("ProcessUntilDate")))
				.Where(r => (r.ProcessUntilDate < DateTime.UtcNow))
				.Split(res => (res.ObjectID,
				       new ObjectDescriptor(res.ObjectID, res.TypeID)));

			if(Ids.Count > 0)
			{
				_complianceRuleRaise.RaiseCoruEvent(SVMConst.CR_Ticket_Resubmission, objectDescriptors);

				// This runs only after the event call returns; if that call throws, the flag stays
				// 0 and the same rows can be selected by a later Execute.
				UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(
				    SVMConst.ActivityClassBaseId,
				    "ResubmissionDateNotified",
				    "1 AS ResubmissionDateNotified", "[Expression-ObjectID] IN (@IDs)");

				updateQueryCommand.AsqlParameters.Add("@IDs", Ids);
				DALHelper.ExecuteCommand(updateQueryCommand);
			}
		}
	}
}
