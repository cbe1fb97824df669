using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.Portal.BizLayer.Processing
{
    ///<summary>
    ///BizLogic queue is used to process ProvisioningWorkItems
    ///</summary>
    public class BizLogicProcessQueue : ProcessQueue
    {}
}
