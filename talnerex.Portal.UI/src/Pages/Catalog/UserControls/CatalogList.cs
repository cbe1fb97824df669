using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    /// <summary>
    /// The services of the catalog page: the services the order recipient may order from the current
    /// portfolio (CatalogExpressions.GetServicesBasicWhereExpression), narrowed by WhereExpression
    /// (search terms or category), one ServiceItemTemplate row each. In preview mode the catalog is
    /// shown as PreviewUser would see it and nothing can be ordered.
    /// </summary>
    public class CatalogList : ListUserControl
    {
        protected PagedDataList catalogItems;
        protected HtmlTable mainTable;

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        protected override Guid ObjectClassId
        {
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"); }
        }

        protected override string DefaultRowTemplate
        {
            get { return "~/Portal/GridTemplates/ServiceItemTemplate.ascx"; }
        }

        public bool IsPreviewMode
        {
            get { return ViewState["IsPreviewMode"] as bool? ?? false; }
            set { ViewState["IsPreviewMode"] = value; }
        }

        public Guid PreviewUser
        {
            get { return ViewState["PreviewUser"] is Guid ? (Guid)ViewState["PreviewUser"] : Guid.Empty; }
            set { ViewState["PreviewUser"] = value; }
        }

        /// <summary>Shown instead of the list when no service matches.</summary>
        public string EmptyListMessage
        {
            get { return catalogItems.EmptyListMessage; }
            set { catalogItems.EmptyListMessage = value; }
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return catalogItems;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            CatalogHelper.InitDataListPageNumAndSizeFromRequest(catalogItems);
        }

        protected override string GetAdditionalColumns()
        {
            return CatalogHelper.GetServicesBasicAdditionalColumns() + ", " + CatalogHelper.GetServicesWithPriceColumnExpression();
        }

        protected override string GetWhereExpression()
        {
            string basicWhere = IsPreviewMode
                ? CatalogExpressions.GetServicesBasicWhereExpression(PreviewUser, SessionHelper.CurrentPortfolio)
                : CatalogHelper.GetServicesBasicWhereExpression();
            return string.IsNullOrEmpty(WhereExpression) ? basicWhere : string.Format("{0} AND ({1})", basicWhere, WhereExpression);
        }
    }
}
