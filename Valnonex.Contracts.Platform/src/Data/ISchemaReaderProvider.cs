using System;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Service to provide schema information.
    /// </summary>
    public interface ISchemaReaderProvider
    {
        /// <summary>
        /// Gets the type ID from name
        /// </summary>
        /// <param name="name">Name of type</param>
        /// <returns></returns>
        Guid TypeGetIdFromName(string name);

        /// <summary>
        /// Gets the type display name from ID
        /// </summary>
        /// <param name="typeId">ID of type</param>
        /// <returns></returns>        
        string TypeGetDisplayNameFromId(Guid typeId);

        /// <summary>
        /// Get class ID from name
        /// </summary>
        /// <param name="name">Name of class</param>
        /// <returns></returns>
        Guid ClassGetIdFromName(string name);

        /// <summary>
        /// Gets display name for a class.
        /// </summary>
        /// <param name="classId">ID of class</param>
        /// <returns></returns>        
        string ClassGetDisplayNameFromId(Guid classId);

        /// <summary>
        /// Checks if a type exists or not.
        /// </summary>
        /// <param name="name">Name of type</param>
        /// <returns></returns>
        bool TypeExists(string name);

        /// <summary>
        /// Gets the meta information of the attribute of a class.
        /// </summary>
        /// <param name="className">Name of class</param>
        /// <param name="attributeName">Name of attribute</param>
        /// <returns></returns>
        string GetMetaInfo(string className, string attributeName);

        /// <summary>
        /// Checks if the class is a pickup-class.
        /// </summary>
        /// <param name="className">Name of class.</param>
        /// <returns><c>true</c> if class is a pickup-class, <c>false</c> otherwise.</returns>
        bool IsPickup(string className);
        /// <summary>
        /// Returns the base data definition of a simple type, given the type's name. The result is
        /// a string, in the same way as GetMetaInfo.
        /// </summary>
        string GetSimpleTypeBaseDataDefinition(string typeName);
    }
}
