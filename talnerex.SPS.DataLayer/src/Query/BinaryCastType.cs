/*
 * Arithmetic and bitwise operator kinds, with NotPossible as the zero default.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal enum BinaryCastType
  {
    NotPossible,
    Plus,
    Minus,
    Multiply,
    Divide,
    Modulo,
    BitAnd,
    BitOr,
    BitExOr
  }
}
