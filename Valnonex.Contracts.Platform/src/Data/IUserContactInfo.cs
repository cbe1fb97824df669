namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Account info.
    /// </summary>
    public interface IUserContactInfo
    {
        /// <summary>
        /// User name.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// email address of the user 
        /// </summary>
        string ContactEmail { get; set; }

        /// <summary>
        /// Phone number of the user
        /// </summary>
        string ContactPhone { get; set; }

        /// <summary>
        /// Company name
        /// </summary>
        string CompanyName { get; set; }
    }
}
