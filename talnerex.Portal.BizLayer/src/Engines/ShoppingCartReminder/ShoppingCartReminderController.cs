/*
 * Engine controller for the shopping cart reminder; its only setting is ShoppingCartReminderWorker
 * as the worker type the engine framework runs.
 */
using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using System;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.ComponentContracts;

namespace talnerex.Portal.BizLayer.Engines.ShoppingCartReminder
{
    /// <summary>
    /// Shopping cart reminder Engine Controller
    /// </summary>
    public class ShoppingCartReminderController : EngineController
    {
        #region Properties

        protected override Type WorkerType => typeof(ShoppingCartReminderWorker);

        #endregion
    }
}
