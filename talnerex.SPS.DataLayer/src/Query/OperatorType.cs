/*
 * Operator and token kinds for the query parser. The implicit values run from Attribute 0 to
 * Option 31, while T, Dummy and OrderBy are fixed far above them at 19999, 20000 and 30000.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum OperatorType
  {
    Attribute,
    Literal,
    Eof,

    PlusMinus,
    Dot,
    Comma,
    As,
    CaseSimple,
    CaseSearch,
    When,
    Then,
    Else,
    End,
    Compare,
    Not,
    Logical,
    LogicalIsNull,
    LogicalOr,
    LogicalAnd,

    OpenBracket,
    CloseBracket,
    OpenCollectionBracket,
    CloseCollectionBracket,
    AggregateFunction,
    Binary,

    BracketFunktion,

    Minus,

    In,
    SubQueryFunktion,
    TableAliasFunction,
    MacroFunction,
    Option,
    T = 19999,
    Dummy = 20000,
    OrderBy = 30000,
  }
}
