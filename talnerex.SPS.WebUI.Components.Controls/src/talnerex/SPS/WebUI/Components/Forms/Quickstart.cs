namespace talnerex.SPS.WebUI.Components.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI.HtmlControls;
    using Valnonex.PerformanceMonitoring.Server;
    using BizLayer.Client.Tabulators;
    using BizLayer.Common.Tabulators;
    using Controls.Reports;
    using Controls.Quickstart;
    using Logic;
    using ReportingService2008;

    using talnerex.SPS.DataLayer;


    /// <summary>
    /// Represents the Quickstart form class which have controls to show the hierarchical content.
    /// </summary>
    public class Quickstart : BaseWebForm
    {
        private const String ParentParameter = "parent";
        private const String ReportContainer = "reportContainer";
        private const String ReportFilter = "reportFilter";

        private Guid _currentItem;

        /// <summary>
        /// The quick start table1.
        /// </summary>
        protected QuickStartTable QuickStartTable1;

        /// <summary>
        /// The short description.
        /// </summary>
        protected HtmlTableCell ShortDescription;
        /// <summary>
        /// The horizontal devider.
        /// </summary>
        protected HtmlTableRow HorizontalDivider;
        /// <summary>
        /// The logo.
        /// </summary>
        protected HtmlTableRow Logo;
        /// <summary>
        /// The content column.
        /// </summary>
        protected HtmlTableCell ContentColumn;
        /// <summary>
        /// The help link.
        /// </summary>
        protected HtmlAnchor HelpLink;
        /// <summary>
        /// The help icon.
        /// </summary>
        protected HtmlImage HelpIcon;
        /// <summary>
        /// The head1.
        /// </summary>
        protected HtmlHead Head1;
        /// <summary>
        /// The form1.
        /// </summary>
        protected HtmlForm form1;

        protected override void OnInit(EventArgs e)
        {
            PerformanceDataController.Instance.LogData("Quickstart", "Server: OnInit Start");
            base.OnInit(e);

        }

        /// <summary>
        /// The page_ load.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void Page_Load(object sender, EventArgs e)
        {
            PerformanceDataController.Instance.LogData("Quickstart", "Server: Page_Load Start");
            List<ContentItem> items = new List<ContentItem>();
            ContentItem currentItem = null;

            // Report mode takes precedence over tab mode, and both depend on the parent query
            // value being a valid Guid.
            if (Request.QueryString[ReportContainer] != null && Convert.ToBoolean(Request.QueryString[ReportContainer]))
            {
                items.AddRange(Array.ConvertAll(
                    new ReportHelper().GetReports(Request.QueryString[ReportFilter]),

                    // create the conter item for the reports in the list.
                    item =>
                    {
                        try
                        {
                            // A report whose item cannot be built, for example because of a bad
                            // parent id, gives null and is dropped below.
                            return new ReportContentItem(item, new Guid(Request.QueryString[ParentParameter]));
                        }
                        catch
                        {
                        }
                        return null;
                    }
                    ));

                // clear the bad items.
                items.RemoveAll(item => item == null);

                // sort the collection on the humainzed name.
                items.Sort((ContentItem a, ContentItem b) => string.Compare(a.Title, b.Title));

                // Unlike the lambda above, this Guid parse is not guarded, so a bad parent value
                // throws here.
                currentItem = new ContentItem(TabulatorManager.Instance.GetTabInfo(new Guid(Request.QueryString[ParentParameter])));
            }
            else if (Request.QueryString[ParentParameter] != null)
            {
                TabulatorTreeInfo[] parentData = TabulatorManager.Instance.GetTabTree(new Guid(Request.QueryString[ParentParameter]), true);

                if (parentData != null)
                {
                    foreach (TabulatorTreeInfo item in parentData)
                    {
                        // skip the other items.
                        if (item.Tabulator.TypeID != SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContentTypeQuickStartTab"))
                            continue;

                        items.Add(new ContentItem(item.Tabulator));
                    }

                    TabulatorInfo parentTabulator = TabulatorManager.Instance.GetTabInfo(new Guid(Request.QueryString[ParentParameter]));

                    if (parentTabulator != null)
                    {
                        currentItem = new ContentItem(parentTabulator);
                    }

                    // Tabs are ordered by their configured position, while reports are ordered by
                    // title.
                    items.Sort((x, y) => x.Position.CompareTo(y.Position));
                }
            }

            // With no current item, the controls are left unfilled and _currentItem stays
            // Guid.Empty.
            if (currentItem != null)
            {
                _currentItem = currentItem.Tabulator.TabulatorID;

                FillControls(items, currentItem);
            }
            PerformanceDataController.Instance.LogData("QuickStart", "Server: Page_Load Complete");
        }

        protected override void PreRenderChild()
        {
            ScriptHelper.RegisterScriptFile(this, "/SPS/Forms/QuickStart.js", false);

            // The current tabulator id is handed to QuickStart.js; it is Guid.Empty when nothing
            // was resolved.
            RegisterGlobalVariable("quickstartHeaderValue", _currentItem.ToString());
        }

        /// <summary>
        /// The fill controls.
        /// </summary>
        /// <param name="contentItems">
        /// The content items.
        /// </param>
        /// <param name="currentItem">
        /// The current item.
        /// </param>
        private void FillControls(List<ContentItem> contentItems, ContentItem currentItem)
        {
            QuickStartTable1.ContentItems = contentItems;
            ShortDescription.InnerHtml = String.Format("<span class=\"HorizontalDivider\">{0}</span>", currentItem.ShortDescription);
            Head1.Title = currentItem.ShortDescription;
            HorizontalDivider.Visible = Logo.Visible = currentItem.ShowLogo;
            ContentColumn.Style.Add("vertical-align", "top");
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            PerformanceDataController.Instance.LogData("QuickStart", "Server: OnUnload Complete");
        }
    }
}
