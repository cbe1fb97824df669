/*
 * Engine controller for the escalation manager that names Worker as the type the engine runs,
 * adding no initialization of its own.
 */
using System;

using talnerex.ServiceManager.BizLogic.EscalationManager;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.Utility;

using Valnonex.Common;
using Valnonex.DataLayer.Common;
using Valnonex.DataLayer.Persistence;
using Valnonex.Engines;
using Valnonex.Resources;

namespace talnerex.ServiceManager.BizLogic.Engines.EscalationManager
{
    public class Controller : EngineController
    {
        protected override Type WorkerType => typeof(Worker);
    }
}
