/*
 * Engine controller that runs Worker as its worker type.
 */
using System;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.IncidentAutoCloser
{
	public class Controller : EngineController
	{
		protected override Type WorkerType => typeof(Worker);
	}
}
