/*
 * Singleton escalation worker. Each activation ends early unless the certificate check passes, and
 * otherwise runs a new EscalationRunner over the tickets. Two public methods let callers refresh
 * single entries in the shared EscalationManagerCache, for a service time profile or for a
 * country's holidays.
 */
using System;
using System.Threading;
using talnerex.ServiceManager.BizLogic;
using talnerex.ServiceManager.BizLogic.EscalationManager;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Resources;

namespace talnerex.ServiceManager.BizLogic.Engines.EscalationManager
{
    public class Worker : SingletonWorkerEngine<Valnonex.Engines.Contracts.DataContracts.DTO>, IEscalationWorker
    {
        private readonly ILog _log = LogFactory.GetLog(typeof(Worker));
        private static readonly TimeSpan _lockTimeout = TimeSpan.FromSeconds(10);
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        
        protected override void ActivateCore(Valnonex.Engines.Contracts.DataContracts.DTO activationParms)
        {
            // Without a valid certificate the run logs at info level and stops before any ticket
            // is checked.
            if (!EngineValidator.IsSvmCertificateValid())
            {
                _log.Info($"Service Manager - Escalation manager: Unable to run activation. Service Manager certificate is not installed.");
                return;
            }

            _log.Debug($"Service Manager - Escalation manager: Started checking tickets.");
            new EscalationRunner().DoWork();
            _log.Debug($"Service Manager - Escalation manager: Finished checking tickets.");
        }

        /// <summary>
        /// Refreshes one service time profile, chosen by object id, in the process-wide cache
        /// instance.
        /// </summary>
        public void UpdateServiceTimeProfileCachedItem(Guid objectId)
        {
            EscalationManagerCache.Instance.UpdateServiceTimeProfileCachedItem(objectId);
        }

        /// <summary>
        /// Refreshes the cached holidays for one country, identified by its integer code.
        /// </summary>
        public void UpdateCountryHolidayCachedItem(int country)
        {
            EscalationManagerCache.Instance.UpdateCountryHolidayCachedItem(country);
        }
    }
}
