/*
 * Lists change approvals in decider mode with check boxes, filtered by a search panel. On the
 * first request the panel's state filter is preset to in-approval. At pre-render, after load and
 * postback handling, the panel's where clause is copied into the list.
 */
using System;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public class ChangeApprovals : BasePage
    {
        protected ChangeApprovalsList ChangesListControl;
        protected ChangeApprovalsSearchPanel ChangeApprovalsSearchPanelControl;

        public override Guid TabulatorId
        {
            // Uses the base tab when one is set; Guid.Empty falls back to the fixed
            // change-approvals tab.
            get { return (base.TabulatorId != Guid.Empty) ? base.TabulatorId : Constants.TabulatorId_Decide_ChangeApprovals; }
        }

        #region Page_Init
        protected override void OnInit(EventArgs e)
        {
            //Turn on decider mode
            ChangesListControl.IsDeciderView = true;
            ChangesListControl.ShowCheckBoxes = true;
            base.OnInit(e);
        }
        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            ChangesListControl.WhereExpression = ChangeApprovalsSearchPanelControl.WhereClause;

            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The default is applied only on the first request, so a state the user picks later is
            // not reset on postback.
            if (!IsPostBack)
            {
                // by default the filter will be applied for "in approval" state only
                this.ChangeApprovalsSearchPanelControl.SetFilterOrderStateValue(SPS.Contracts.ServiceManager.DataContracts.ChangeState.InApproval);
            }
        }
    }
}
