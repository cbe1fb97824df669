/*
 * The kinds of schema relation used by SchemaRelationAttribute, numbered 0 to 9, with Class as 0.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public enum SchemaRelationType
    {
        Class = 0,
        Type = 1,
        Enum = 2,
        Association = 3,
        Instance = 4,
        NavigationPropertyListChoice = 5,
        Object = 6,
        ObjectDefinition = 7,
        OnlyRelation = 8,
        Pickup = 9
    }
}
