using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Raised for query text that does not parse, and for expressions whose parameters or types do
  /// not fit. The message is the resource string for the key, formatted with the arguments.
  /// </summary>
  [Serializable]
  public class ExpressionParserException : ApplicationException
  {
    #region Constructors

    private ExpressionParserException(string message) : base(message)
    {
    }

    /// <summary>
    /// Creates a new instance of a ExpressionParserException using serialization.
    /// </summary>
    protected ExpressionParserException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    #endregion

    /// <summary>
    /// Builds the exception for a resource key; the arguments fill the placeholders of the
    /// resource text. Without a resource text the key and the arguments make the message.
    /// </summary>
    public static ExpressionParserException BuildException(string key, params object[] args)
    {
      string message = ResourceHelper.GetString(typeof(ExpressionParserException), key, args);
      if (string.IsNullOrEmpty(message) || message == key)
        message = args == null || args.Length == 0 ? key : key + ": " + string.Join(", ", args);
      return new ExpressionParserException(message);
    }
  }
}
