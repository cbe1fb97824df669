namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Kind of a service as a combined service: a plain service, a bundle, a configuration group
    /// or a service set (values as the ServiceType column of the catalog queries gives them).
    /// </summary>
    public enum CombinedServiceType
    {
        Service = 0,
        None = Service,
        SimpleService = Service,
        Bundle = 1,
        ServiceBundleOrLegacyConfigurationGroup = Bundle,
        CombinedServiceParent = Bundle,
        Group = 2,
        ConfigGroup = Group,
        ConfigurationGroup = Group,
        Set = 3,
        ServiceSet = Set,
        Other = Service,
        ServiceBundle = Bundle
    }
}
