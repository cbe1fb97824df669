/*
 * Describes one relation: its kind and cascade, left and right attributes and data definitions,
 * the N:M definition and attributes, and database names.
 */
using System;
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IRelation : ISchemaItem
  {
    TypeRelation TypeRelation { get; }
    ObjectRelationType RelationClass { get; }
    DBRelation DBRelation { get; }
    /// <summary>
    /// Resolves to the two-valued Schema.RelationCascade, not the four-valued connector enum that
    /// AddRelationToTable takes.
    /// </summary>
    RelationCascade RelationCascade { get; }

    IAttribute LeftAttribute { get; }
    IAttribute RightAttribute { get; }

    IAttribute GetAttribute(ObjectRelation.Side side);

    IDataDefinition LeftDataDefinition { get; }
    IDataDefinition RightDataDefinition { get; }
    IDataDefinition NMDataDefinition { get; }
    IAttribute LeftNMAttribute { get; }
    IAttribute RightNMAttribute { get; }

    string DBNMTableName { get; }
    String DBRelationName { get; }
    String DBLeftRelationName { get; }
    String DBRightRelationName { get; }
  }
}
