using System.Collections.Generic;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// A subscription file of the catalog as XmlSerializer reads it: the subscription name and the
    /// products it holds.
    /// </summary>
    public class SubscriptionItemList
    {
        public string Subscription { get; set; }

        public List<SubscriptionProduct> Products { get; set; }
    }

    public class SubscriptionProduct
    {
        public string Name { get; set; }
    }
}
