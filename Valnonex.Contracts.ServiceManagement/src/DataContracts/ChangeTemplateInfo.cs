/*
 * Change template settings on top of TemplateInfo: integer impact, urgency, classification and
 * change type codes, an SLA id, and free-text fields for risks, counteractions, rollback, cost,
 * resources and timeline.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class ChangeTemplateInfo : TemplateInfo
    {
        public int Impact { get; set; }
        public int Urgency { get; set; }
        public int ChangeClassification { set; get; }
        public int TypeOfChange { set; get; }
        public Guid SLA { get; set; }

        public string KnownRisks { set; get; }
        public string Counteractions { set; get; }

        public string RollbackStrategy { set; get; }
        public string CostEstimation { set; get; }
        public string RequiredRessources { set; get; }
        public string Timeline { set; get; }
    }
}
