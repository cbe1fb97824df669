namespace Valnonex.Workflows.Activities.Common.Data
{
  using System.ComponentModel;

  /// <summary>
  /// An bool value which can have three states.
  /// </summary>
  public enum UndefinedBool
  {
    /// <summary>
    /// Defaults to False (0) if unset, so NotSet must be assigned explicitly.
    /// </summary>
    [Description("Not Set")]
    NotSet = -1,
    [Description("False")]
    False = 0,
    [Description("True")]
    True = 1
  }
}
