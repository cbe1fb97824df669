/*
 * Worker pool for the main business-logic queue, using ProcessQueue behaviour unchanged.
 */
namespace talnerex.LicenseManager.BizLogic.Processing
{
    using Valnonex.WorkProcess.Core.Processing;

    public class BizLogicProcessQueue : ProcessQueue
    {
    }
}
