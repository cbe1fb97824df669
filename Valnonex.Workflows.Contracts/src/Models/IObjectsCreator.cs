using System;

namespace Valnonex.Workflows.Contracts.Models
{
    /// <summary>
    /// Factory for the contract interfaces, so callers need not know the concrete types. The
    /// parameterless CreateObjectReference returns an empty reference whose properties the caller
    /// must set.
    /// </summary>
    public interface IObjectsCreator
    {
        /// <summary>
        /// Create new instance of workflow argument
        /// </summary>
        /// <param name="name">The argument name</param>
        /// <returns>New instance of workflow argument</returns>
        IWorkflowArgument CreateArgument(string name, object value);

        /// <summary>
        /// Create new (empty) instance of reference object for the entity
        /// </summary>
        /// <returns>New (empty) instance of reference object for the entity</returns>
        IObjectReference CreateObjectReference();

        /// <summary>
        /// Create new instance of reference object for the entity
        /// </summary>
        /// <param name="name">The name of the entity</param>
        /// <param name="typeId">The entity type Id</param>
        /// <param name="objectId">The entity Id</param>
        /// <param name="type">The entity type</param>
        /// <returns>New instance of reference object for the entity</returns>
        IObjectReference CreateObjectReference(string name, Guid typeId, Guid objectId, int type);
    }
}
