/*
 * Lists change activities awaiting approval in a paged data list, as a ListUserControl whose
 * overridden hooks supply the data-bound control, the class id, the filter, the extra columns and
 * the sort. The filter joins the general change expression, any WhereExpression set by the caller
 * and an EXISTS test on the approvals expression with AND. Rows are sorted newest first by
 * CreatedDate. Each row is rendered through an item template which, when it is a
 * ChangeApprovalItemTemplate, receives the ShowCheckBoxes and IsDeciderView flags set on this
 * control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.GridTemplates;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public class ChangeApprovalsList : ListUserControl
    {
        #region Controls

        protected PagedDataList ChangesDataList;

        #endregion

        #region Properties

        public bool ShowCheckBoxes
        {
            get { return _showCheckboxes; }
            set { _showCheckboxes = value; }
        }

        public PagedDataList DataList { get { return GetDataBoundControl(); } }
        public Guid TabulatorId
        {
            get
            {
                BasePage basePage = Page as BasePage;
                return basePage != null ? basePage.TabulatorId : Guid.Empty;
            }
        }

        public bool IsDeciderView
        {
            get { return _isDeciderView; }
            set { _isDeciderView = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Wires header styling and the default row template before base initialization. A
        /// RowTemplate set from markup is kept, and only an empty one gets the
        /// ChangeApprovalItemTemplate path.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ChangesDataList.ShowHeaderWhenListIsEmpty = true;

            InitRowTemplate();
            ChangesDataList.ItemDataBound += ChangeItemsListItemDataBound;
            base.OnInit(e);
        }

        private void InitRowTemplate()
        {
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }

        /// <summary>
        /// Only the header row is touched. Its firstColumn cell is 25px wide when checkboxes are
        /// shown and 1px otherwise, so the header matches rows that may or may not carry a
        /// checkbox.
        /// </summary>
        private void ChangeItemsListItemDataBound(object sender, DataListItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                HtmlTableCell firstColumn = e.Item.FindControl("firstColumn") as HtmlTableCell;
                if (firstColumn != null)
                {
                    firstColumn.Attributes.Add("style", string.Format("width:{0};", ShowCheckBoxes ? "25px" : "1px"));
                }
            }
        }
        protected override ITemplate LoadRowTemplate(DataListItem dataListItem)
        {
            ITemplate template = base.LoadRowTemplate(dataListItem);
            ChangeApprovalItemTemplate approvalTemplate = template as ChangeApprovalItemTemplate;
            // Templates of any other type are returned unchanged. Only a
            // ChangeApprovalItemTemplate gets this control's display flags copied in, once per
            // data item.
            if (approvalTemplate != null)
            {
                DataRow dataRow = ((DataRowView)dataListItem.DataItem).Row;
                approvalTemplate.ShowCheckBoxes = ShowCheckBoxes;
                approvalTemplate.IsDeciderView = IsDeciderView;
            }
            return template;
        }
        protected override string GetWhereExpression()
        {
            var whereCriteria = new List<string>
            {
                SupportHelper.GetChangeGeneralWhereExpression()
            };

            if (!string.IsNullOrEmpty(WhereExpression))
            {
                whereCriteria.Add(WhereExpression);
            }

            // The approvals template is built for the alias "base" and wrapped in EXISTS, so the
            // condition holds only when that subquery yields at least one row.
            string approvalsExpression =
                string.Format(
                    "EXISTS({0})",
                    HomePageHelper.GetChangeApprovalsExpressionsTemplate("base", true));

            whereCriteria.Add(approvalsExpression);

            // With WhereExpression "A" the result is "<general> AND A AND EXISTS(<approvals>)".
            // Without a WhereExpression the middle part is left out, so the general part and the
            // EXISTS part are always present.
            return string.Join(" AND ", whereCriteria.ToArray());
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {  selectParams.OrderByArray = new string[] { "CreatedDate", "DESC" };
            base.InitSelectParams(selectParams);
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return ChangesDataList;
        }

        protected override Guid ObjectClassId
        {
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"); }
        }

        /// <summary>
        /// Appends an ApprovalTaskObjID column, taken from the opened-approvals expression, after
        /// the change columns. The leading comma in the format joins it to that list.
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            return
                SupportHelper.GetChangeAdditionalColumns() +
                string.Format(", {0} As ApprovalTaskObjID",
                              HomePageHelper.GetChangeOpennedApprovalsExpressions());
            
        }
        /// <summary>
        /// This control has no main table, so null is returned.
        /// </summary>
        public override HtmlTable MainTableControl { get { return null; } }

        private string _defaultRowTemplate = "~/Portal/GridTemplates/ChangeApprovalItemTemplate.ascx";
        private bool _showCheckboxes = false;
        private bool _isDeciderView = false;
        #endregion
    }
}
