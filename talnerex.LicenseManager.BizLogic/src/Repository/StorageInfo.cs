/*
 * Base for objects kept in AppStorage. LastUpdated is read-only to callers and is set only by the
 * storage helper after a read or write. Increment throws unless a subclass overrides it.
 */
namespace talnerex.LicenseManager.BizLogic.Repository
{
    using System;

    /// <summary>
    /// Бизнес-объект, инкапсулирующий логику информации о состоянии процесса.
    /// </summary>
    public abstract class StorageInfo
    {
        private DateTime lastUpdated;

        public DateTime LastUpdated
        {
            get { return lastUpdated; }
        }

        internal void SetLastUpdated(DateTime dt)
        {
            lastUpdated = dt;
        }

        public virtual void Increment(StorageInfo lastInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
