using System;
using Valnonex.Contracts.Platform.Maintenance;

namespace Valnonex.Contracts.Platform.Licensing
{
    /// <summary>
    /// Abstraction to license-related stuff.
    /// </summary>
    public interface ILicenseProvider
    {
        /// <summary>
        /// Current license version.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Check whether core is licensed.
        /// </summary>
        /// <returns><c>true</c> if core is licensed, <c>false</c> otherwise.</returns>
        bool IsLicensed();

        /// <summary>
        /// Check whether product is licensed.
        /// </summary>
        /// <param name="product">Product name.</param>
        /// <returns><c>true</c> if product is licensed, <c>false</c> otherwise.</returns>
        bool IsLicensed(string product);
        
        /// <summary>
        /// Check if the element is licensed. Options can restrict the licensing.
        /// </summary>
        /// <param name="elementName">Element name.</param>
        /// <param name="id">Id of the element (e.g. plugin element).</param>
        /// <returns><c>true</c> if element is licensed, <c>false</c> otherwise.</returns>
        bool IsLicensed(string elementName, Guid id);

        /// <summary>
        /// Get default product certificate
        /// </summary>
        ICertificate DefaultProductCertificate { get; }

        /// <summary>
        /// Event executed when different license information is available.
        /// </summary>
        event Action OnChange;
    }
}
