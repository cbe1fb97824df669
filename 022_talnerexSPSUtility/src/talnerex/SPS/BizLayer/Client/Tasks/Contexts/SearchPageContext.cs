using System;

namespace talnerex.SPS.BizLayer.Client.Tasks.Contexts
{
    /// <summary>
    /// Data context of a search page: the objects selected in its result grid.
    /// </summary>
    [Serializable]
    public class SearchPageContext : GenericContext
    {
    }
}
