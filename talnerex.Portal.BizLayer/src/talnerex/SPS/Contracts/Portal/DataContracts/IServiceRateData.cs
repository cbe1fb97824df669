namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How the users rated a service: the average rate and the number of ratings.
    /// </summary>
    public interface IServiceRateData
    {
        decimal AverageRate { get; set; }

        int RatingsCount { get; set; }
    }
}
