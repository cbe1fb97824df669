/*
 * Singleton worker that closes tickets left waiting too long. It needs a valid certificate and the
 * auto-close flag from freshly reloaded configuration. It then queries incident and service
 * request activities that are paused waiting for the user, or solved, with PausedDate at least the
 * configured number of days ago. Each is closed through the ticket service with mails to
 * initiator, related responsible users and users. A failure on one ticket is logged and the loop
 * moves to the next.
 */
using System;
using System.Threading;
using System.Data;
using talnerex.ServiceManager.BizLogic;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Engines;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Common;
using Valnonex.Resources;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Utility;

namespace talnerex.ServiceManager.BizLogic.Engines.IncidentAutoCloser
{
    public class Worker : SingletonWorkerEngine<Valnonex.Engines.Contracts.DataContracts.DTO>, talnerex.SPS.Contracts.ServiceManager.ServiceContracts.IIncidentAutoCloserWorker
    {
        private readonly ILog _log = LogFactory.GetLog(typeof(Worker));
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        protected override void ActivateCore(Valnonex.Engines.Contracts.DataContracts.DTO activationParms)
        {
            if (!EngineValidator.IsSvmCertificateValid())
            {
                _log.Info($"Unable to run activation. Service Manager certificate is not installed.");
                return;
            }

            var globalConfig = new talnerex.SPS.Utility.GlobalConfiguration.ServiceDeskConfigurationAttributes();
            // The flag is read from this reloaded object, while SendAutoClosingMails takes its
            // timeout from the provider instance.
            globalConfig.Reload();

            if (!globalConfig.CloseIncidentOnResponseTimeout)
            {
                _log.Info($"Service Manager - Auto close incidents when time outs is disabled");
                return;
            }

            _log.Info("Service Manager - Auto close incidents when time outs: Started checking.");
            SendAutoClosingMails();
            _log.Info($"Service Manager - Auto close incidents when time outs: Finished checking.");
        }

        public void SendAutoClosingMails()
        {
            var config = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
            // DATEDIFF counts day boundaries: with a timeout of 7, a ticket paused 7 or more
            // calendar days ago matches. Solved tickets match on State alone, regardless of
            // Reason, but still need the PausedDate condition.
            var activities_resultSet = talnerex.SPS.DataLayer.FragmentRequestBase.SimpleLoad(talnerex.ServiceManager.Common.DataContracts.SVMConst.ActivityClassBaseId, "[Expression-ObjectID] as ObjectID, CloseRelatedIncidents", $@"T(SPSCommonClassBase).TypeID IN ('{talnerex.ServiceManager.Common.DataContracts.SVMConst.IncidentTypeId}', '{talnerex.ServiceManager.Common.DataContracts.SVMConst.ServiceRequestTypeId}')
	AND DATEDIFF(Day, PausedDate, GETDATE()) >= {config.IncidentUserResponseTimeOut}
	AND (
		(T(SPSCommonClassBase).State = {(int)ActivityState.Paused} AND T(SPSCommonClassBase).Reason = {(int)PauseReason.WaitingForUser})
			OR (T(SPSCommonClassBase).State = {(int)ActivityState.Solved})
	)").Rows;

            var closedCount = 0;

            foreach (DataRow closeTicket in activities_resultSet)
            {
                // Set before the try so the error log can name the ticket, or show Guid.Empty if
                // reading ObjectID itself failed.
                var id = Guid.Empty;

                try
                {
                    id = closeTicket.Field<Guid>("ObjectID");

                    // Each close uses the Close action and reason Completed and copies
                    // CloseRelatedIncidents from the row. Its comment is the Solution resource
                    // string in the default culture.
                    var closeIncidentInfo = new CloseIncidentInfo {
                        Id = id, ActivityAction = (int)ActivityAction.Close,
                        CloseRelatedIncidents = Valnonex.Common.ConvertHelper.ParseBool(closeTicket["CloseRelatedIncidents"]),
                        Reason = (int)CloseReason.Completed,
                        SendMailToInitiator = true,
                        SendMailToRelatedResponsibleUsers = true,
                        SendMailToUsers = true,
                        Comments = GRM.GetString(typeof(ServiceManager.BizLogic.Engines.IncidentAutoCloser.Worker), "Solution", talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.DefaultCulture.Culture)
                    };

                    // The ticket service is resolved from the service locator again for every row.
                    ServiceLocator.Current.GetInstance<ITicketService>().Close(closeIncidentInfo);

                    closedCount++;
                }
                catch (Exception ex)
                {
                    _log.Error($"Service Manager - Auto close tickets when time outs. Cannot close ticket with ID: '{id}'.", ex);
                }
            }

            // A run that closed nothing logs no summary, and failed closes are not counted.
            if (closedCount > 0)
            {
                _log.Info($"Service Manager - Auto close tickets when time outs: {closedCount} ticket(s) successfully closed");
            }
        }
    }
}
