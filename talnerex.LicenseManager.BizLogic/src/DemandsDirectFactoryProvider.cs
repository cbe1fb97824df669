/*
 * Keeps one process-wide IDemandsDirectFactory creator: Init stores the delegate and
 * GetDemandsDirectFactory invokes it on every call, so Init must run before any lookup.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;

namespace talnerex.LicenseManager.BizLogic
{
    public static class DemandsDirectFactoryProvider
    {
        private static Func<IDemandsDirectFactory> _demandsDirectFactory;

        public static void Init(Func<IDemandsDirectFactory> demandsDirectFactory)
        {
            // Only the first non-null delegate is kept; later Init calls cannot replace it.
            if (_demandsDirectFactory != null) return;

            _demandsDirectFactory = demandsDirectFactory;
        }

        public static IDemandsDirectFactory GetDemandsDirectFactory()
        {
            if (_demandsDirectFactory == null)
            {
                throw new Exception("DemandsDirectFactoryProvider is not initialized. Call Init method to initialize static fields.");
            }

            // Whether each call yields a new factory depends on the delegate registered in Init.
            return _demandsDirectFactory();
        }
    }
}
