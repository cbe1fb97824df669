using System;

namespace Valnonex.Contracts.Common
{
    /// <summary>
    /// Kind of schema target; Class is 0 and is the default.
    /// </summary>
    public enum SchemaRelationType
    {
        Class = 0,
        Type = 1,
        Enum = 2
    }
}
