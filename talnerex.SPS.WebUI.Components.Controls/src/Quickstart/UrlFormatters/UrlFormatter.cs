/*
 * Base of the quick-start URL builders. GetUrl asks the subclass for a raw URL through TakeUrl and
 * passes it to AttachParammeters, which appends the tabulator's UrlParameter. Subclasses receive
 * the ContentItem through the constructor and read it through the Tabulator property.
 */
#region Using Directives
using System;
using talnerex.SPS.BizLayer.Common.Tabulators;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    /// <summary>
    /// Creates urls for Quickstart items.
    /// </summary>
    public abstract class UrlFormatter
    {
        private readonly ContentItem _tabulator;

        protected UrlFormatter(ContentItem tabulator)
        {
            this._tabulator = tabulator;
        }

        /// <summary>
        /// TakeUrl runs before AttachParammeters, so any change TakeUrl makes to the item is
        /// already visible when parameters are attached.
        /// </summary>
        public virtual string GetUrl()
        {
            return AttachParammeters(TakeUrl());
        }

        /// <summary>
        /// Generates url for tabulator.
        /// </summary>
        protected abstract string TakeUrl();

        /// <summary>
        /// Appends url parameters 
        /// </summary>
        protected virtual string AttachParammeters(string url)
        {
            // For example, "/a.aspx" with "x=1" gives "/a.aspx?x=1", and "/a.aspx?y=2" gives
            // "/a.aspx?y=2&x=1". An empty url stays empty, and an empty parameter leaves the url
            // unchanged.
            return string.IsNullOrEmpty(url)
                       ? string.Empty
                       : url +
                         Convert.ToString(string.IsNullOrEmpty(Tabulator.Tabulator.UrlParameter) ? string.Empty : string.Format("{0}{1}", (url.Contains("?") ? "&" : "?"), Tabulator.Tabulator.UrlParameter));
        }

        /// <summary>
        /// Gets the tabulator.
        /// </summary>
        protected ContentItem Tabulator
        {
            get { return _tabulator; }
        }
    }
}
