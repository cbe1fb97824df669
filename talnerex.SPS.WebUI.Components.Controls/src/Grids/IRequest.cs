namespace talnerex.SPS.WebUI.Components.Controls.Grids
{
    /// <summary>
    /// What a fragment request loads: the class (SPSObjectName), the where text and the additional columns.
    /// </summary>
    public interface IRequest
    {
        string SPSObjectName { get; }

        string SPSWhere { get; }

        string SPSAdditionalColumns { get; }
    }
}
