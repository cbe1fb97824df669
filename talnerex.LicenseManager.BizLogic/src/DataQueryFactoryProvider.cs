/*
 * Keeps one process-wide IDataQueryFactory creator: Init stores the delegate and
 * GetDataQueryFactory invokes it on every call, so Init must run before any lookup.
 */
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using System;

namespace talnerex.LicenseManager.BizLogic
{
    public static class DataQueryFactoryProvider
    {
        private static Func<IDataQueryFactory> _dataQueryFactory;

        public static void Init(Func<IDataQueryFactory> dataQueryFactory)
        {
            // The first non-null Init wins and later calls are ignored; passing null leaves the
            // provider unset, so a later Init can still set it.
            if (_dataQueryFactory != null) return;

            _dataQueryFactory = dataQueryFactory;
        }

        public static IDataQueryFactory GetDataQueryFactory()
        {
            if (_dataQueryFactory == null)
            {
                throw new Exception("DataQueryFactoryProvider is not initialized. Call Init method to initialize static fields.");
            }

            return _dataQueryFactory();
        }

    }
}
