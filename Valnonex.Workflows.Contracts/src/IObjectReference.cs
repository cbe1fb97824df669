/*
 * Reference to an entity by type id, object id, name and integer type.
 */
using System;

namespace Valnonex.Workflows.Contracts
{
    public interface IObjectReference
    {
        Guid TypeId { get; set; }

        Guid ObjectId { get; set; }

        string Name { get; set; }

        int Type { get; set; }
    }
}
