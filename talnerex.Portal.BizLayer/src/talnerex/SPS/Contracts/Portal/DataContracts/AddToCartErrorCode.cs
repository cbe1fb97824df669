namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Why services could not be added to the shopping cart; Success when they could.
    /// </summary>
    public enum AddToCartErrorCode
    {
        Success = 0,
        Fail = 1,
        ItemsAreEmpty = 2,
        NotValidServices = 3,
        ExcludingServicesInWorkplace = 4,
        ExcludingServicesInCart = 5,
        ExcludingEachOther = 6,
        ServicesMissingTarget = 7,
        ServicesMissingCustomForm = 8,
        MissingRequiredServices = 9,
        CombinedServiceHaveNoSelectedChildren = 10
    }
}
