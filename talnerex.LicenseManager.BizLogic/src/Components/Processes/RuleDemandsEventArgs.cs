/*
 * Event data naming one demand rule; Guid.Empty stands for all rules.
 */
namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    [System.Serializable]
    public class RuleDemandsEventArgs : System.EventArgs
    {
        public RuleDemandsEventArgs(System.Guid demandRuleObjId)
        {
            DemandRuleObjId = demandRuleObjId;
        }

        public System.Guid DemandRuleObjId { get; set; }
    }
}
