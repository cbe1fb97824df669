namespace talnerex.SPS.Utility.GlobalConfiguration.ContractManager
{
    // Configured in SPSGlobalConfigurationClassContractManagement as comma-separated names.

    public enum ContractStatus
    {
        Active,
        Closed
    }

    public enum ContractItemStatus
    {
        Active,
        Closed
    }
}
