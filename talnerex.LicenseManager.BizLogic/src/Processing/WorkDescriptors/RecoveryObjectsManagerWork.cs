/*
 * Packages a recovery target and action as serializable work that, when performed, passes them as
 * one event-args object to the RecoveryObjectsManager singleton.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RecoveryObjectsManagerWork : IWork
    {

        private readonly RecoveryObjectsEventArgs _args;

        [ExcludeFromCodeCoverage]
        public RecoveryObjectsManagerWork(RecoveryObjectsEventArgs args)
        {
            _args = args;
        }

        /// <summary>
        /// Builds the event args from target and action, so callers can queue work without creating
        /// RecoveryObjectsEventArgs themselves.
        /// </summary>
        public RecoveryObjectsManagerWork(RecoveryTarget target, RecoveryAction action)
        {            
            _args = new RecoveryObjectsEventArgs(target, action);
        }


        public void Perform()
        {
            RecoveryObjectsManager.Instance.PerformAction(_args);            
        }
    }
}
