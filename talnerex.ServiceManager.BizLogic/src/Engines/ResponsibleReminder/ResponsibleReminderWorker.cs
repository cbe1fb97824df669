/*
 * Singleton engine worker. On each activation it has ResponsibleReminderService send the
 * responsible reminder mails and logs when the check starts and ends. The activation parameters
 * are not used.
 */
using System;
using System.Threading;
using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;

namespace talnerex.ServiceManager.BizLogic.Engines.ResponsibleReminder
{
	public class ResponsibleReminderWorker : SingletonWorkerEngine<DTO>, IResponsibleReminderWorker
	{
		private static readonly TimeSpan          _lockTimeout = TimeSpan.FromSeconds(10);
		private static readonly SemaphoreSlim _lock        = new SemaphoreSlim(1, 1);

		private readonly ILog _log = LogFactory.GetLog(typeof(ResponsibleReminderWorker));

		/// <summary>
		/// Each call creates a new ResponsibleReminderService.
		/// </summary>
		protected override void ActivateCore(DTO activationParms)
		{
			_log.Info("Service Desk - Responsible Reminder manager: Started checking tickets.");
			new ResponsibleReminderService().SendResponsibleReminderMails();
			_log.Info( "Service Desk - Responsible Reminder manager: Finished checking tickets.");
		}
	}
}
