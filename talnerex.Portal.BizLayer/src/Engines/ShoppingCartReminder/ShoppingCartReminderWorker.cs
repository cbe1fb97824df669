/*
 * Engine worker that sends shopping cart reminders through ShoppingCartReminderService. A static
 * one-slot semaphore allows one reminder run at a time across all worker instances. An activation
 * that cannot get the slot within ten seconds logs a warning and skips the run.
 */
using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using System;
using System.Threading;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.ComponentContracts;

namespace talnerex.Portal.BizLayer.Engines.ShoppingCartReminder
{
    /// <summary>
    /// Shopping cart reminder Engine Worker
    /// </summary>
    public class ShoppingCartReminderWorker: SingletonWorkerEngine<DTO>, IShoppingCartReminderWorker
    {
        #region Fields

        private readonly ILog _log = LogFactory.GetLog(typeof(ShoppingCartReminderWorker));

        /// <summary>
        /// Temeout for getting mutex lock
        /// </summary>
        private static readonly TimeSpan _lockTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Lock to be set when engine in use
        /// </summary>
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        #endregion

        #region Methods

        protected override void ActivateCore(DTO activationParms)
        {
            _log.Info("Service Catalog - Shopping Cart Reminder manager: Started checking shopping carts.");
            // Wait returns false after the timeout instead of throwing, which sends the activation
            // to the warning branch.
            if (_lock.Wait(_lockTimeout))
            {
                try
                {
                    _log.Debug("Service Catalog - Shopping Cart Reminder manager: Lock acquired.");
                    new ShoppingCartReminderService().Remind();
                }
                finally
                {
                    // Released only on the path where Wait succeeded, and inside a finally so an
                    // exception in Remind cannot leave the slot taken.
                    _lock.Release();
                    _log.Debug("Service Catalog - Shopping Cart Reminder manager: Lock released.");
                }
            }
            else
            {
                _log.Warning("Service Catalog - Shopping Cart Reminder manager: Engine is not processed as the previous engine activation has not finished yet.");
            }

            // Logged in both branches, also when the run was skipped.
            _log.Info("Service Catalog - Shopping Cart Reminder manager: Finished checking shopping carts.");
        }

        #endregion
    }
}
