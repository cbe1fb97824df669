/*
 * Caches service time profiles by ID and country holidays by country number in concurrent
 * dictionaries behind a single shared instance. An entry is built the first time it is requested,
 * and the Update methods remove it so that the next request builds it again.
 */
using System;
using System.Collections.Concurrent;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    public class EscalationManagerCache
    {
        private readonly ConcurrentDictionary<Guid,ServiceTimeProfile> _serviceTimeProfiles;
        private readonly ConcurrentDictionary<int, CountryHolidays> _countriesHolidays;
   

        private EscalationManagerCache()
        {
            _serviceTimeProfiles = new ConcurrentDictionary<Guid, ServiceTimeProfile>();
            _countriesHolidays = new ConcurrentDictionary<int, CountryHolidays>();
        }

        /// <summary>
        /// The instance comes from a static field initializer in a nested class, so the runtime
        /// creates it once.
        /// </summary>
        public static EscalationManagerCache Instance
        {
            get { return SingletonProvider.SingletonInstance; }
        }

        /// <summary>
        /// Only removes the entry, and a missing key is ignored; GetServiceTimeProfile rebuilds the
        /// profile on its next call.
        /// </summary>
        public void UpdateServiceTimeProfileCachedItem(Guid objectId)
        {
            ServiceTimeProfile serviceTimeProfile;
            _serviceTimeProfiles.TryRemove(objectId, out serviceTimeProfile);
        }

        public void UpdateCountryHolidayCachedItem(int country)
        {
            CountryHolidays countryHolidays;
            _countriesHolidays.TryRemove(country, out countryHolidays);
        }

        public CountryHolidays GetCountryHolidays(int country)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one value is
            // stored and returned.
            return _countriesHolidays.GetOrAdd(country, id => new CountryHolidays(id));
        }

        /// <summary>
        /// Returns the working minutes between two UTC times under the profile, or 0 when no
        /// profile is returned.
        /// </summary>
        public int GetWorkingTimeDifference(Guid stpID, DateTime start, DateTime end)
        {
            var serviceTimeProfile = GetServiceTimeProfile(stpID);
            if (serviceTimeProfile != null)
            {
                return serviceTimeProfile.GetWorkingMinutesBetweenUtc(start, end);
            }
            return 0;
        }

        internal ServiceTimeProfile GetServiceTimeProfile(Guid objectId)
        {
            // The factory method receives the object ID as its argument.
            return _serviceTimeProfiles.GetOrAdd(objectId, ServiceTimeProfile.CreateServiceTimeProfile);
        }

        private static class SingletonProvider
        {
            public static readonly EscalationManagerCache SingletonInstance = new EscalationManagerCache();
        }
    }
}
