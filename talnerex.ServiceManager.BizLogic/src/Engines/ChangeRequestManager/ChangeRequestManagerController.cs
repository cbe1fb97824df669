/*
 * Engine controller that only links the change-request engine to ChangeRequestManagerWorker as its
 * worker type.
 */
using System;

using Valnonex.Common;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.ChangeRequestManager
{
    public class ChangeRequestManagerController : EngineController
    {
        protected override Type WorkerType => typeof(ChangeRequestManagerWorker);
    }
}
