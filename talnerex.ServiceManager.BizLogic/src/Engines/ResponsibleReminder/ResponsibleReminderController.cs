/*
 * Engine controller that runs ResponsibleReminderWorker as its worker type.
 */
using System;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.ResponsibleReminder
{
	public class ResponsibleReminderController : EngineController
	{
		protected override Type WorkerType => typeof(ResponsibleReminderWorker);
	}
}
