/*
 * Kinds of query tree nodes, from expressions and attributes to literals and order-by.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum NodeType
  {
    Expression,
    Attribute,
    BinaryOperator,
    UnaryOperator,
    FunctionOperator,
    Literal,
    OrderBy
  }
}
