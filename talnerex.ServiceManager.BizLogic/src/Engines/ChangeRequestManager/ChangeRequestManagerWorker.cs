/*
 * Singleton worker that has a new ChangeRequestManagerService process change requests whose date
 * has been reached on each activation, with debug logging around the run.
 */
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;

using Valnonex.Common;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.ChangeRequestManager
{
    public class ChangeRequestManagerWorker : SingletonWorkerEngine<Valnonex.Engines.Contracts.DataContracts.DTO>, IChangeRequestManagerWorker
    {
        private readonly ILog _log = LogFactory.GetLog(typeof(ChangeRequestManagerWorker));

        protected override void ActivateCore(Valnonex.Engines.Contracts.DataContracts.DTO activationParms)
        {
            _log.Debug($"Service Desk - Change Request manager: Started checking change requests.");
            // Exceptions from the service are not caught here, so the finished message is logged
            // only after a successful run.
            new ChangeRequestManagerService().ProcessChangeRequestsDateReached();
            _log.Debug($"Service Desk - Change Request manager: Finished checking change requests.");
        }        
    }
}
