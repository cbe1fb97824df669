/*
 * Bracketed function forms, from string and date functions to user and security calls,
 * sub-queries, joins and casts. NoBracketFunctionType sits at 28, so IfDef is 29 and SubFilter 30.
 */
using Valnonex.DataLayer.Common;

namespace talnerex.SPS.DataLayer.Query
{
  public enum BracketFunctionType
  {
    Reverse,
    IsNull,
    CurrentUserID,
    InteractiveUserID,
    CurrentSecurity,
    GetDate,
    Coalesce,
    SubQuery,
    Exists,
    PatIndex,
    Left,
    Len,
    LTrim,
    Replace,
    Right,
    RTrim,
    SubString,
    DateAdd,
    DateDiff,
    DatePart,
    NewID,
    Cast,
    IsUsedInType,
    TOperator,
    Join,
    TypeClassOperator,
    Recursive,
    Abs,
    NoBracketFunctionType,
    IfDef,
    SubFilter,
  }
}
