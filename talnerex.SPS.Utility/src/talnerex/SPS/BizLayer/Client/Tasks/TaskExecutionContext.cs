namespace talnerex.SPS.BizLayer.Client.Tasks
{
    /// <summary>
    /// Where a task runs: on a page as a whole or on a fragment (an object row) of it.
    /// </summary>
    public enum TaskExecutionContext
    {
        Page,
        Fragment,
        // The fragment grid's name for a grid on a page.
        Classic = Page
    }
}
