using System;

namespace talnerex.SPS.DataLayer.Schema.Internal.DataProtection
{
    /// <summary>
    /// Api to check for Data Protection informations
    /// </summary>
    public interface IProtectedDataItems
    {
        /// <summary>
        /// Tipes the are unique.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <returns></returns>
        bool IsUnique(Guid typeId);

        /// <summary>
        /// Gets the state of the protection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        DataProtectionState GetProtectionState(Guid id);

        /// <summary>
        /// Determines whether [is protected attribute] [the specified attribute].
        /// </summary>
        /// <param name="dataDefinition">The attribute.</param>
        /// <returns>
        ///   <c>true</c> if [is protected attribute] [the specified attribute]; otherwise, <c>false</c>.
        /// </returns>
        bool IsProtectedDataDefinition(IDataDefinition dataDefinition);
        /// <summary>
        /// Gets the name of the protected attribute.
        /// </summary>
        /// <param name="dataDefinition">The attribute.</param>
        /// <returns></returns>
        string GetProtectedAttributeName(IDataDefinition dataDefinition);
    }
}
