/*
 * Finds objects of one escalation type whose remaining minutes have fallen to or below a per-type
 * near-escalation threshold. It raises a compliance rule event for them and sets their
 * {EscalationName}PointNotified column to 1. The constructor asks an EscalationHelper, built from
 * the type and configuration, for the rule ID, filter and column list once. Execute then loads
 * rows with them, filters the matches in memory, and raises the event and runs the update only
 * when something matched.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;

#endregion

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	internal class NearEscalationCondition : BaseEscalationCondition
	{
		private readonly EscalationHelper _helper;
		private readonly IComplianceRuleRaise _complianceRuleRaise;
		private readonly Guid _coRuID;
		private readonly string _whereExpression;
		private readonly string _columns;

		public NearEscalationCondition(EscalationType type,
		                               IServiceDeskConfiguration config,
		                               IComplianceRuleRaise complianceRuleTrigger)
		{
			// The rule ID, filter expression and column list are read once here into readonly
			// fields, so they stay fixed for the lifetime of this instance.
			_helper = new EscalationHelper(type, config);
			_complianceRuleRaise = complianceRuleTrigger;
			_coRuID = _helper.GetNearEscalationCoRuID();
			_whereExpression = _helper.GetNearEscalationConditionWhereExpression();
			_columns = _helper.GetNearEscalationConditionColumns();
		}

		/// <summary>
		/// A null Minutes becomes -1 and is dropped; otherwise a row is kept when Minutes is not
		/// above the threshold for its TypeID. With a threshold of 30, rows with 25 and 30 are kept
		/// and a row with 31 is dropped.
		/// </summary>
		public override void Execute()
		{
			// ReSharper disable once UseDeconstruction
			IReadOnlyDictionary<Guid, int> nearMinutes = _helper.NearMinutes;

			(IReadOnlyList<Guid> Ids, IReadOnlyList<ObjectDescriptor> objectDescriptors) = BaseEscalationCondition.LoadData(_columns,
			                                                                                                                _whereExpression,
			                                                                                                                row => (TypeID: row.Field<Guid>("TypeID"), ObjID: row.Field<Guid>("ObjID"), Minutes: row.Field<int?>("Minutes") ?? -1))
				.Where(res => res.Minutes != -1 && !(res.Minutes > nearMinutes[res.TypeID]))
				.Split(res => (res.ObjID,
				       new ObjectDescriptor(res.ObjID, res.TypeID)));

			if(Ids.Count > 0)
			{
				// The event is raised before the flag is written, so the update only runs when the
				// event call returned without throwing.
				_complianceRuleRaise.RaiseCoruEvent(_coRuID,
				                                    objectDescriptors);

				String NearEscalationname = _helper.EscalationName;
				// The column name is built from the escalation name, so each escalation type sets
				// its own notified flag.
				UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
				                                                               NearEscalationname + "PointNotified",
				                                                               "1 AS " + NearEscalationname + "PointNotified",
				                                                               "[Expression-ObjectID] IN (@IDs)");
				// All matched object IDs go into one list parameter, so a single update marks
				// every one of them.
				updateQueryCommand.AsqlParameters.Add("@IDs", Ids);
				DALHelper.ExecuteCommand(updateQueryCommand);
			}
		}
	}
}
