namespace talnerex.SPS.BizLayer.Client
{
  /// <summary>
  /// Result of a client task (an action run from a dialog, form or wizard) as reported to the
  /// task manager. Callers name the successful end Success, Successful or ActionSuccessful.
  /// </summary>
  public enum TaskExecutionResult
  {
    None = 0,
    Success = 1,
    Successful = Success,
    ActionSuccessful = Success,
    /// <summary>Changes were applied and the task goes on (dialog or wizard stays open).</summary>
    Apply = 2
  }
}
