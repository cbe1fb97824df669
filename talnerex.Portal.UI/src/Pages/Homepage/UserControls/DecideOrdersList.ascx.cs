/*
 * Shows a list of orders with check boxes, filtered by an expression that is rebuilt on every
 * request just before rendering. A core condition and an optional extra filter are kept in
 * ViewState and joined with AND. If no core condition has been set, it defaults to orders that
 * have approvals assigned to the current user. A computed approval-task column is added to the
 * list through AdditionalColumns.
 */
namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    using System.Collections.Generic;
    using System.Web.UI.HtmlControls;

    using talnerex.Portal.UI.Components;
    using talnerex.Portal.UI.Pages.Workplace;
    using talnerex.Portal.UI.Pages.Workplace.UserControls;
    using talnerex.Portal.UI.UserControls;

    public class DecideOrdersList : BaseUserControl
    {
        protected RateDialog rateDialog;
        protected ApproveDeclineOrderPopups approveDeclineOrderPopups;
        protected OrdersList ordersList;

        public override HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Kept in ViewState so it survives postbacks. It is appended after the core condition; a
        /// null or empty value adds nothing.
        /// </summary>
        public string WhereExpression
        {
            get
            {
                return (string)this.ViewState["WhereExpression"]; 
            }

            set
            {
                this.ViewState["WhereExpression"] = value; 
            }
        }

        public OrdersList OrdersListControl
        {
            get
            { 
                return ordersList;
            }
        }

        /// <summary>
        /// If this is empty at pre-render, BuildOrdersWhereExpression fills it with the default
        /// EXISTS condition, and that default then stays in ViewState.
        /// </summary>
        public string CoreWhereExpression
        {
            get
            {
                return (string)this.ViewState["CoreWhereExpression"]; 
            }

            set
            {
                this.ViewState["CoreWhereExpression"] = value; 
            }
        }

        protected string AdditionalColumns
        {
            get
            {
                return (string)this.ViewState["AdditionalColumns"];
            }
            set
            {
                this.ViewState["AdditionalColumns"] = value;
            }
        }
        
        protected override void OnInit(System.EventArgs e)
        {
            ordersList.ShowCheckBoxes = true;

            base.OnInit(e);
        }

        /// <summary>
        /// The filter is built here rather than earlier, so values set during load or by postback
        /// events in the same request are included.
        /// </summary>
        protected override void OnPreRender(System.EventArgs e)
        {
            ordersList.WhereExpression = BuildOrdersWhereExpression();
            ordersList.AdditionalColumns = AdditionalColumns;

            base.OnPreRender(e);
        }

        /// <summary>
        /// Virtual, so a derived list can supply its own expression. Example: core "X" with
        /// WhereExpression "Y" gives "X AND Y"; with an empty WhereExpression the result is just
        /// "X".
        /// </summary>
        protected virtual string BuildOrdersWhereExpression()
        {
            string approvalsCheck = Order.GetOrderOpennedApprovalsExpressions();
            
            // Setting this is a side effect that OnPreRender relies on, because it reads
            // AdditionalColumns only after this method returns.
            AdditionalColumns = approvalsCheck + " AS ApprovalTaskObjID"; 

            if(string.IsNullOrEmpty(CoreWhereExpression))
            { 
                CoreWhereExpression = "EXISTS(" + Order.GetOrdersWithCurrentUserAssignedApprovalsExpression() + ")";
            }

            var orderExpressionParts = new List<string>
                                       {
                                           CoreWhereExpression,
                                       }; 

            if(!string.IsNullOrEmpty(WhereExpression))
            { 
                orderExpressionParts.Add(WhereExpression);
            }

            string orderExpression = string.Join(" AND ", orderExpressionParts.ToArray()); 

            return orderExpression;
        }
    }
}
