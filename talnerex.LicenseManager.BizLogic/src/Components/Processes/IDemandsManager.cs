/*
 * Contracts for removing invalid demands and creating demands. The generic variant adds overloads
 * that take event arguments, plus PerformAction, which takes DemandAction flags.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public interface IDemandsManager
    {
        void RemoveInvalidDemands();

        void CreateDemands();
    }

    public interface IDemandsManager<TEventArgs> : IDemandsManager where TEventArgs : EventArgs
    {
        void RemoveInvalidDemands( TEventArgs args );

        void CreateDemands( TEventArgs args );

        void PerformAction(DemandAction action, TEventArgs args);
    }
}
