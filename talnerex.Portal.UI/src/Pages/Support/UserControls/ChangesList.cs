/*
 * Lists change records in a paged data list, newest first by CreatedDate, filtered by
 * SupportHelper's basic change expression plus any extra WhereExpression and showing its change
 * columns. During init it falls back to a default row template when none is set and hooks item
 * binding so the header can be adjusted: the first spacer row is hidden when the list is empty,
 * and the RequestChangeButton in the header is pointed at the EditChange page.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class ChangesList : ListUserControl
    {
        protected PagedDataList ChangesDataList;
        private string _requestChangeUrl;
        /// <summary>
        /// Used only when RowTemplate is still empty at OnInit, so a template set beforehand wins.
        /// </summary>
        private string _defaultRowTemplate = "~/Portal/GridTemplates/ChangeItemTemplate.ascx";

        public PagedDataList DataList
        {
            get
            {
                return GetDataBoundControl();
            }
        }

        private bool _showRequestChangePanel = true;
     
        public bool ShowRequestChangePanel
        {
            get { return _showRequestChangePanel; }
            set { _showRequestChangePanel = value; }
        }

        /// <summary>
        /// Returns value of current tabulator
        /// </summary>
        public Guid TabulatorId
        {
            get
            {
                var page = Page as BasePage;
                return page != null ? page.TabulatorId : Guid.Empty;
            }
        }

        protected virtual string RequestChangeUrl 
        {
            get 
            {
                // Resolved on first use and then cached for the lifetime of the control.
                if (_requestChangeUrl == null)
                {
                    _requestChangeUrl = ResolveUrl("~/Portal/Pages/Support/EditChange.aspx");
                }
                return _requestChangeUrl ;
            }
            
        }


        protected override void OnInit(EventArgs e)
        {
            // Keeps the header bound for an empty list, so the header handler still runs and can
            // hide the spacer row.
            ChangesDataList.ShowHeaderWhenListIsEmpty = true;
            InitRowTemplate();
            ChangesDataList.ItemDataBound += ChangeItemsListItemDataBound;
            base.OnInit(e);
        }

        private void InitRowTemplate()
        {
            if (String.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }

        private void ChangeItemsListItemDataBound(object sender, DataListItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                InitFirstHeaderSpacer(e.Item);
                InitHeaderTemplateButtons(e);
            }
        }

        private void InitFirstHeaderSpacer(DataListItem item)
        {
            // The spacer row is hidden only when the bound source has no rows and the header
            // template contains that row.
            if (item != null && ChangesDataList.DataSourceCount == 0)
            {
                var headerItemTemplateRow = item.FindControl("firstSpacerTr") as HtmlTableRow;
                if (headerItemTemplateRow != null)
                {
                    headerItemTemplateRow.Visible = false;
                }
            }
        }

        private void InitHeaderTemplateButtons(DataListItemEventArgs e)
        {
            // The button lives in the header template, so it is looked up within the header item;
            // if the template lacks it, nothing is set.
            var requestChangeButton = this.FindControl<PortalButton>(e.Item, "RequestChangeButton");
            if (requestChangeButton != null)
            {
                requestChangeButton.NavigateUrl = RequestChangeUrl;
            }
        }

        protected override string GetWhereExpression()
        {
            string filter = SupportHelper.GetUserChangeBasicWhereExpression();
            if ( !string.IsNullOrEmpty( WhereExpression ))
            {
                // The extra filter is parenthesised so an OR inside it stays within the AND,
                // giving "base AND (a OR b)".
                filter = String.Format( "{0} AND ({1})", filter, WhereExpression );
            }
            return filter;
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // Column name followed by direction: newest changes first.
            selectParams.OrderByArray = new[] {"CreatedDate", "DESC"};
            base.InitSelectParams(selectParams);
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return ChangesDataList;
        }

        protected override System.Guid ObjectClassId
        {
            get
            {
                return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
            }
        }

        protected override string GetAdditionalColumns()
        {
            return SupportHelper.GetChangeAdditionalColumns();
        }

        public override HtmlTable MainTableControl
        {
            get
            {
                // This list has no main table, so callers always get null.
                return null;
            }
        }
    }
}
