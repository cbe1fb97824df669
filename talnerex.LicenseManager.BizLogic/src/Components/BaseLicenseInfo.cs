using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Contains license id with the information about the usage of it.
    /// </summary>
    /// <remarks>
    /// This is mostly a structure information storage
    /// </remarks>
    [ExcludeFromCodeCoverage]
    internal class BaseLicenseInfo
    {
        /// <summary>
        /// Gets the Id from the LicenseInfo
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the AvailableCount from the LicenseInfo
        /// </summary>
        public int AvailableCount { get; set; }

        /// <summary>
        /// Gets the Unlimited from the LicenseInfo
        /// </summary>
        public bool Unlimited { get; set; }

        /// <summary>
        /// Gets the validation result for the License
        /// </summary>
        public LicenseValidationResult ValidationResult { get; set; }

        /// <summary>
        /// Gets the count of assigned user for the license.
        /// </summary>
        public int AssocCount { get; set; }
    }

    /// <summary>
    /// Collection which stores the LicenseInfos and the assignment count.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class BaseLicenseInfoCollection : System.Collections.ObjectModel.Collection<BaseLicenseInfo>
    {
        /// <summary>
        /// Adds a <see cref="BaseLicenseInfo"/> object to this collection.
        /// </summary>
        /// <param name="id">Gets the ID</param>
        /// <param name="count">Gets the license count</param>
        /// <param name="unlimited">Gets the unlimited property</param>
        /// <param name="validationResult">Contains the evaluated license validation result.</param>
        /// <param name="assocCount">Gets the number of associations</param>
        /// <returns>The added <see cref="BaseLicenseInfo"/>.</returns>
        public BaseLicenseInfo Add(Guid id, int count, bool unlimited, LicenseValidationResult validationResult, int assocCount)
        {
            // All five values are stored exactly as passed; no range or duplicate check is made,
            // so the same id can be added twice and a negative count is kept as is.
            var bi = new BaseLicenseInfo { Id = id, AvailableCount = count, Unlimited = unlimited, ValidationResult = validationResult, AssocCount = assocCount };
            // Calls the inherited Collection<T>.Add, so the new entry is appended at the end and
            // insertion order is preserved.
            Add(bi);
            return bi;
        }

        /// <summary>
        /// Tries to find a license info by the id provided.
        /// </summary>
        /// <param name="id">The id of the license infos to find.</param>
        /// <returns>Returns the baseLicenseInfo. If no base license info is found for given id the method returns null.</returns>
        public BaseLicenseInfo Find(Guid id)
        {
            // Linear scan over the backing list; cost grows with the number of entries, which
            // suits the small per-license collections this holds.
            foreach (var info in Items)
            {
                if (info.Id == id)
                {
                    // Returns the first match only, so if an id was added twice the later entries
                    // are never found.
                    return info;
                }
            }
            // Callers must handle null; an empty collection or an unknown id both end here.
            return null;
        }
    }
}
