namespace talnerex.SPS.ApplicationController.General
{
    /// <summary>Icon of an alert shown when a page starts.</summary>
    public enum StartupAlertIcon
    {
        Alert,
        Error,
        Information,
        Question,
        Stop
    }
}
