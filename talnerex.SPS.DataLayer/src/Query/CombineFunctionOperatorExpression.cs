namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Sub-query variant; ConstructCopy returns this subclass so the parser keeps the type.
  /// </summary>
  public class CombineFunctionOperatorExpression : SubQueryFunctionOperatorExpression
  {
    #region Public - Functions

    /// <summary>
    /// Constructs the copy.
    /// </summary>
    /// <param name="parseString">The parse string.</param>
    /// <param name="position">The position.</param>
    /// <returns>A copy.</returns>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      return new CombineFunctionOperatorExpression();
    }
    #endregion
  }
}
