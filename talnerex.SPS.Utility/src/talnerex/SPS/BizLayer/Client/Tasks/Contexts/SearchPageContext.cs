using System;

namespace talnerex.SPS.BizLayer.Client.Tasks.Contexts
{
    /// <summary>
    /// Data context of a search page: the objects selected in its result grid.
    /// </summary>
    [Serializable]
    public class SearchPageContext : GenericContext
    {
        /// <summary>Class of the grid's rows.</summary>
        public Guid SelectedFragmentClass { get; set; }

        /// <summary>Grid layout the rows are shown with.</summary>
        public Guid GridLayout { get; set; }

        /// <summary>Row (fragment) ids of the selected rows, at the same index as SelectedObjects.</summary>
        public Guid[] FragmentIds { get; set; } = new Guid[0];

        /// <summary>Where clause of the grid's query.</summary>
        public string WhereClause { get; set; }
    }
}
