/*
 * Engine controller that runs GlobalConfigurationWorker as one shared worker and declares that it
 * needs the data layer.
 */
using System;
using talnerex.SPS.Engines;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class GlobalConfigurationController : EngineController
    {
        protected override Type WorkerType => typeof(GlobalConfigurationWorker);

        [Obsolete]
        protected override bool NeedDatalayer => true;
        protected override bool UseSharedWorker => true;
    }
}
