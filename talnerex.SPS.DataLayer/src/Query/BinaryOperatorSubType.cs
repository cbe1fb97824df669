/*
 * Subtypes of binary operators: arithmetic, comparison, Like, logical, bitwise and join kinds,
 * with NoSubType as the zero default.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum BinaryOperatorSubType
  {
    NoSubType,
    Plus,
    Minus,
    Multiply,
    Divide,
    Modulo,
    Equal,
    UnEqual,
    Greater,
    Lower,
    GreaterEqual,
    LowerEqual,
    Like,
    And,
    Or,
    BinaryXor,
    BinaryAnd,
    BinaryOr,
    InnerJoin,
    LeftJoin,
    RightJoin
  }
}
