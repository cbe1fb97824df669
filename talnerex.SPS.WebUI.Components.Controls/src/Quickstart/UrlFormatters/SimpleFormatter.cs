/*
 * Uses the tabulator's stored Url as the raw URL, and the base class then appends UrlParameter to
 * it.
 */
#region Using Directives
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    /// <summary>
    /// Returns url from ContentItem.
    /// </summary>
    public class SimpleFormatter : UrlFormatter
    {
        public SimpleFormatter(ContentItem tabulator)
            : base(tabulator)
        {

        }

        /// <summary>
        /// The value is returned unchanged. A null or empty Url becomes an empty result in the base
        /// AttachParammeters.
        /// </summary>
        protected override string TakeUrl()
        {
            return Tabulator.Tabulator.Url;
        }
    }
}
