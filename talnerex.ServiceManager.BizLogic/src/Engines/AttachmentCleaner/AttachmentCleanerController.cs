/*
 * Engine controller for the attachment cleaner. It names its worker type and, once per process,
 * initializes the data engine from the configured connection string and starts the event service.
 */
using System;

using talnerex.ServiceManager.BizLogic.Services;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

using Valnonex.Common;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.AttachmentCleaner
{
    public class AttachmentCleanerController : EngineController
    {
        private static bool initialized = false;
        private static object objectSync = new object();

        protected override Type WorkerType => typeof(AttachmentCleanerWorker);

        protected override void InitializeEngine()
        {
            // Double-checked lock: the unlocked check skips locking once setup is done, and the
            // check inside the lock stops a thread that was waiting from initializing a second
            // time.
            if (initialized)
                return;

            lock (objectSync)
            {
                if (initialized)
                    return;

                if (!SPSDataEngine.Instance().IsInitialized)
                    SPSDataEngine.Instance().Initialize(Provider.Settings["talnerex.SPS.DataLayer-databaseConnectString"], "SQLServer");

                EventService.Instance.Initialize();

                initialized = true;
            }
        }
    }
}
