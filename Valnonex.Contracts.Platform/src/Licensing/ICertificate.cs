using System;
using Valnonex.Contracts.Platform.DataSource;

namespace Valnonex.Contracts.Platform.Licensing
{
    /// <summary>
    /// Interface Definition for the license certificate
    /// </summary>
    public interface ICertificate
    {
        /// <summary>
        /// Unique ID of this license.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Time/Date of creation.
        /// </summary>
        DateTime CreationDate { get; }

        /// <summary>
        /// "Valid until time".
        /// </summary>
        DateTime ValidUntil { get; }

        /// <summary>
        /// License key of this license.
        /// </summary>
        string LicenseKey { get; }

        /// <summary>
        /// Installation GUID of this certificate
        /// </summary>
        string UniqueInstallationID { get; }

        /// <summary>
        /// Number of seats available.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Options for the elements that are licensed with this license.
        /// </summary>
        string Option { get; }

        /// <summary>
        /// Name of the product that is licensed with this license.
        /// </summary>
        string Product { get; }

        /// <summary>
        /// Name of the customer responsible for this license.
        /// </summary>
        string CustomerName { get; }
    }
}
