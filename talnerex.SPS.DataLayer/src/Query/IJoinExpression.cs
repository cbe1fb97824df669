/*
 * Read access to a join's names, join type, child expression and outer database, schema and table.
 * Only FullAttributeName and ChildExpression can also be set.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal interface IJoinExpression
  {
      string FullAttributeName {get; set;}
      string AliasBaseName {get;}
      JoinType JoinType {get;}
      string JoinName {get;}
      string UniqueJoinName {get;}
      BaseExpression ChildExpression {get;set;}
      string SQLAttributeName {get;}
      string OuterDb {get;}
      string OuterTableSchema {get;}
      string OuterTableName {get;}
  }
}
