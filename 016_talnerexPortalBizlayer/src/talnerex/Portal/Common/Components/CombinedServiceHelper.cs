using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Helpers on the parts of a combined service (bundle, configuration group, service set).
    /// </summary>
    public static class CombinedServiceHelper
    {
        /// <summary>
        /// The parts that are ordered with the combined service unless the user changes it: the
        /// mandatory and the preselected ones, and of those, their own mandatory and preselected
        /// parts, in tree order. Parts that are neither are left out with their subtree.
        /// </summary>
        public static CombinedServiceElementInfo[] GetCombinedServicesMandatoryServices(IEnumerable<CombinedServiceElementInfo> services)
        {
            var result = new List<CombinedServiceElementInfo>();
            CollectMandatoryServices(services, result);
            return result.ToArray();
        }

        private static void CollectMandatoryServices(IEnumerable<CombinedServiceElementInfo> services, List<CombinedServiceElementInfo> result)
        {
            if (services == null)
            {
                return;
            }
            foreach (CombinedServiceElementInfo service in services)
            {
                if (service != null && (service.IsMandatory || service.IsPreselected))
                {
                    result.Add(service);
                    CollectMandatoryServices(service.ChildServices, result);
                }
            }
        }
    }
}
