/*
 * Shows knowledge-base articles as a paged list through the shared list base control. The base
 * asks this class for the class ID, the columns, the where expression, the select parameters and
 * the PagedDataList to bind. Articles are ranked by average rating and then by ArticleID, both
 * descending.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class KBArticlesList : ListUserControl
    {
        #region Controls

        protected PagedDataList kbArticlesList;

        protected HtmlTable mainTable;

        #endregion Controls

        #region Overrided properties

        protected override Guid ObjectClassId
        {
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SVMKBArticleClassBase"); }
        }

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        #endregion

        public Guid TabulatorId
        {
            get
            {
                BasePage basePage = Page as BasePage;
                return basePage != null ? basePage.TabulatorId : Guid.Empty;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit; the default template fills in only when none was set.
            InitRowTemplate();

            base.OnInit(e);
        }

        #region Implementation

        private void InitRowTemplate()
        {
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return kbArticlesList;
        }

        protected override string GetAdditionalColumns()
        {
            return SupportHelper.GetKBArticleAdditionalColumns();
        }

        protected override string GetWhereExpression()
        {
            string whereClause = SupportHelper.GetKBArticleBasicWhereExpression();

            if (!string.IsNullOrEmpty(WhereExpression))
            {
                // The extra filter is wrapped in parentheses and appended to the basic
                // knowledge-base filter, so a basic B and an extra A OR C give B AND (A OR C).
                whereClause = string.Format("{0} AND ({1})", whereClause, WhereExpression);
            }

            return whereClause;
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // Column and direction pairs: highest rated first, with ties broken by descending
            // ArticleID.
            selectParams.OrderByArray = new[] { "RatingAverage", "DESC", "ArticleID", "DESC" };

            base.InitSelectParams(selectParams);
        }

        #endregion Implementation

        #region Fields

        private string _defaultRowTemplate = "~/Portal/GridTemplates/KBArticleItemTemplate.ascx";

        #endregion Fields
    }
}
