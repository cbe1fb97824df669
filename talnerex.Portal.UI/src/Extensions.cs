using System.Data;

namespace talnerex.Portal.UI
{
    /// <summary>
    /// Implemented by controls that are fed a DataTable plus a total count.
    /// </summary>
    public interface IDataBoundData
    {
        /// <summary>
        /// Sets items within the control's underlying
        /// </summary>
        DataTable Data { get; set; }

        /// <summary>
        /// Total count of items, which may differ from the rows currently held in Data.
        /// </summary>
        int TotalCount { get; set; }
    }

    /// <summary>
    /// Whether a list control uses one template or several.
    /// </summary>
    public enum ListControlTemplateMode
    {
        SingleTemplate = 0,
        MultiTemplate = 1
    }
}
