/*
 * Runs the escalation conditions in two fixed groups: first near-escalation checks for the four
 * escalation types plus the reminder-date and process-until-date conditions, then the escalated
 * checks for the same four types. Within each group the conditions run one after another in list
 * order, and none of these methods catches exceptions.
 */
using System.Collections.Generic;

using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    public class EscalationRunner
    {
        private readonly List<BaseEscalationCondition> _escalationConditions;
        private readonly List<BaseEscalationCondition> _checkTicketConditions;

        /// <summary>
        /// Conditions are built once here, so state they compute at construction, such as
        /// EscalatedCondition's WHERE expression and relation IDs, is reused on every run.
        /// </summary>
        public EscalationRunner(IServiceDeskConfiguration config, IComplianceRuleRaise complianceRuleTrigger, ICommonActivityService activityService)
        {
            _escalationConditions = new List<BaseEscalationCondition>(6)
            {
                new NearEscalationCondition(EscalationType.Reaction, config, complianceRuleTrigger),
                new NearEscalationCondition(EscalationType.Solution, config, complianceRuleTrigger),
                new NearEscalationCondition(EscalationType.OlaReaction, config, complianceRuleTrigger),
                new NearEscalationCondition(EscalationType.OlaSolution, config, complianceRuleTrigger),
                new ReminderDateCondition(activityService, complianceRuleTrigger),
                new ProcessUntilDateCondition(complianceRuleTrigger)
            };

            _checkTicketConditions = new List<BaseEscalationCondition>(4)
            {
                new EscalatedCondition(EscalationType.Reaction),
                new EscalatedCondition(EscalationType.Solution),
                new EscalatedCondition(EscalationType.OlaReaction),
                new EscalatedCondition(EscalationType.OlaSolution),
            };
        }

        /// <summary>
        /// Uses the global service desk configuration and new default compliance and activity
        /// service instances.
        /// </summary>
        public EscalationRunner() : this(GlobalConfigurationProvider.Instance.ServiceDeskConfiguration, new ComplianceRuleRaise(), new Services.CommonActivityService())
        {}

        /// <summary>
        /// An exception from SendEscalationMails means CheckTickets does not run in that call.
        /// </summary>
        public void DoWork()
        {
            SendEscalationMails();
            CheckTickets();
        }

        public void SendEscalationMails()
        {
            // An exception from one condition stops the ones after it in the list.
            _escalationConditions.ForEach(e => e.Execute());
        }

        public void CheckTickets()
        {
            _checkTicketConditions.ForEach(e => e.Execute());
        }
    }
}
