/*
 * Shows the details of one change request and the actions the current user may take on it.
 * BindData receives the query result, which GetWhereExpression filters and GetAdditionalColumns
 * extends, and keeps its single row in _dataSourceRow. The display properties, AdjustButtons and
 * the startup scripts all read that row. OnLoad points the attachment list and the journal data
 * source at the ChangeID held in view state. OnPreRender then shows or hides the closed-only
 * parts, lists linked KB articles, sets the buttons and fills the description and solution frames.
 * In decider view, RegisterScripts can also start an approve or decline call automatically.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Valnonex.Web.UI.Controls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using talnerex.ServiceManager.Client;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class Change: DataBoundUserControl
    {
        /// <summary>
        /// The one bound row of the change, or null until BindData succeeds. Most properties return
        /// an empty string when it is null, but HasActiveApprovalTask and AdjustButtons index it
        /// directly, so they need a successful bind.
        /// </summary>
        private DataRow _dataSourceRow;
        /// <summary>
        /// Lazily filled cache for IsClosed. If IsClosed is read before BindData sets the row,
        /// false is cached and kept for the life of this control instance.
        /// </summary>
        private bool? _isClosed;

        protected AttachmentsList attachmentsList;
        protected HtmlTableRow closedChangeOnlySection;
        protected HtmlGenericControl kbArticlesContainer;
        protected HtmlGenericControl buttonsContainer;
        protected HtmlTableRow kbArticlesRow;
        protected HtmlTableRow attachmentsSection;
        protected PortalButton btnBack;
        protected PortalButton btnWithdraw;
        protected PortalButton btnEdit;
        protected PortalButton btnAddAttachments;
        protected PortalButton btnAddComment;
        protected PortalButton btnApprove;
        protected PortalButton btnDecline;

        protected HtmlTable MainTable;
        protected HtmlTableCell DescriptionCell;
        protected talnerex.Portal.UI.UserControls.FrameDescription FrameDescription;
        protected talnerex.Portal.UI.UserControls.FrameDescription FrameSolution;
        protected JournalEntryList JournalItems;
        protected JournalDataSource JournalItemsDataSource;
        protected HtmlTableRow JournalSection;
        protected HtmlTableRow DuplicateButtonsRow;


        /// <summary>
        /// ChangeID lives in view state, so it survives postbacks without being passed again.
        /// </summary>
        private const string _changeIDViewStateKey = "ChangeID";

        /// <summary>
        /// Resolved from the meta name on every access; RegisterPopupVariables uses it to look up
        /// the AttachedUsers attribute.
        /// </summary>
        protected override Guid ObjectClassId
        {
            get
            {
                return SPSDataEngineSchemaReader.ClassGetIDFromName(
                                                    SVMConst.MetaNameForSPSActivityClassBase);
            }
        }

        public override HtmlTable MainTableControl { get { return this.MainTable; } }

        public Guid TabulatorId
        {
            get
            {
                // Guid.Empty is returned when the hosting page is not a
                // talnerex.Portal.UI.BasePage.
                Guid result = Guid.Empty;
                talnerex.Portal.UI.BasePage page = this.Page as talnerex.Portal.UI.BasePage;
                if (page != null) {
                    result = page.TabulatorId;
                }
                return result;
            }
        }

        public Guid ChangeID
        {
            // Gives Guid.Empty when nothing was stored or the stored value is not a Guid.
            get { return ViewState[_changeIDViewStateKey] is Guid ? (Guid)ViewState[_changeIDViewStateKey] : Guid.Empty; }
            set { ViewState[_changeIDViewStateKey] = value; }
        }

        public override PortalButton BackButton
        {
            get { return this.btnBack; }
        }

        protected bool IsClosed
        {
            get
            {
                if (!_isClosed.HasValue)
                {
                    if (_dataSourceRow != null)
                    {
                        // This is an unboxing cast, so the State column must hold a boxed int;
                        // DBNull or any other type throws InvalidCastException.
                        _isClosed = ((int)_dataSourceRow["State"] == (int)talnerex.SPS.Contracts.ServiceManager.DataContracts.ChangeState.Closed); ;
                    }
                    else
                        _isClosed = false;
                }
                return _isClosed.Value;
            }
        }

        protected string StateDisplayString
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    // The value comes HTML-encoded. For a closed change with a reason, the reason
                    // is appended after a comma, e.g. "Closed, Withdrawn".
                    string stateText = GetDataString("StateString");

                    if (IsClosed)
                    {
                        string reason = GetDataString("Reason");
                        if (!String.IsNullOrEmpty(reason))
                        {
                            stateText = stateText + ", " + reason;
                        }
                    }

                    return stateText;
                }
                else
                    return string.Empty;
            }
        }

        protected string TotalEffortsString
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    // Efforts is parsed with 0 as the fallback given to ParseInt and is followed
                    // by the unit, e.g. 8 and "Hours" give "8 Hours".
                    return string.Format("{0} {1}",
                                ConvertHelper.ParseInt(_dataSourceRow["Efforts"], 0),
                                GetDataString("EffortsUnitString"));
                }
                else
                    return string.Empty;
            }
        }

        protected string CloseOrSolvedUntilLabel
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    // Closed changes pair the "Closed" label with ClosedDate; open ones pair
                    // "SolvedUntil" with SolutionPoint.
                    return GetPageString(IsClosed ? "Closed" : "SolvedUntil");
                }
                else
                    return string.Empty;
            }
        }

        protected string CloseOrSolvedUntilDate
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    return GetDataString(IsClosed ? "ClosedDate" : "SolutionPoint");
                }
                else
                    return string.Empty;
            }
        }

        protected string EncodedDescription
        {
            get
            {
                // Read without HTML encoding (false) because the text is rendered as markup in
                // FrameDescription, so it is sanitized here instead.
                return HtmlSanitizer.SanitizeHtml(GetDataString("DescriptionHTML", false));
            }
        }

        protected string EncodedSolution
        {
            get
            {
                string result = string.Empty;
                // Only closed changes show a solution; open ones give an empty string, which
                // leaves FrameSolution empty.
                if (IsClosed)
                {
                    result = HtmlSanitizer.SanitizeHtml(GetDataString("SolutionHTML", false));
                }
                return result;
            }
        }

        /// <summary>
        /// Set by InitTotalCosts during BindData, already converted to the user's currency; it
        /// stays 0 if binding never happened.
        /// </summary>
        private decimal _totalCosts;
        public string TotalCosts
        {
            get
            {
                return DataHelper.FormatPrice(_totalCosts, SessionHelper.CurrentUserCurrency.ID);
            }
        }

        public override System.Web.UI.Control ButtonsContainer
        {
            get
            {
                return this.buttonsContainer;
            }
        }

        internal bool HasActiveApprovalTask
        {
            get
            {
                // True when the ApprovalTaskObjID column from GetAdditionalColumns holds a Guid;
                // DBNull gives false.
                return _dataSourceRow["ApprovalTaskObjID"] is Guid;
            }
        }

        



        private bool? _isDeciderView;
        public bool IsDeciderView
        {
            get
            {
                // Computed once per instance; GetWhereExpression, AdjustButtons and
                // RegisterScripts all depend on it.
                if (!_isDeciderView.HasValue)
                {
                    //we have either been renderrd from the decision screen or 
                    //we have been passed a decider action in the query string
                    BasePage page = this.Page as BasePage;
                    string backUrl = page != null ? page.BackUrl : string.Empty;

                    // The match ignores case and must be greater than 0, so the page name has to
                    // occur after the first character of the back URL.
                    _isDeciderView = backUrl.IndexOf("Decide.aspx", StringComparison.OrdinalIgnoreCase) > 0 ||
                                     backUrl.IndexOf("ChangeApprovals.aspx", StringComparison.OrdinalIgnoreCase) > 0;

                    if (!_isDeciderView.Value)
                    {
                        //if not decider go further and inspect the query string for a decider action
                        //(approve or decline)
                        string action = Request.QueryString["Action"];
                        if (!string.IsNullOrEmpty(action))
                        {
                            // Only "approve", "decline" or "decide", compared case-insensitively
                            // with the invariant culture, make this a decider view; any other
                            // action leaves it false.
                            _isDeciderView = string.Compare(action, "approve", true, CultureInfo.InvariantCulture) == 0 ||
                                             string.Compare(action, "decline", true, CultureInfo.InvariantCulture) == 0 ||
                                             string.Compare(action, "decide", true, CultureInfo.InvariantCulture) == 0;


                        }
                    }
                }
                return _isDeciderView.Value;
            }
        }

        protected string ApproveChangeScript
        {
            get
            {
                // Yields e.g. javascript:DecideChange(true,['<change guid>']); return false; — the
                // trailing return false keeps the button from posting back.
                return string.Format("javascript:DecideChange({0},['{1}']); return false;", "true", ChangeID);
            }
        }

        protected string DeclineChangeScript
        {
            get
            {
                return string.Format("javascript:DecideChange({0},['{1}']); return false;", "false", ChangeID);
            }
        }

        public string AssetNames
        {
            get
            {
                // Selects the asset display expression for the configuration items of the change.
                // The query runs on every read of this property and returns the first non-empty
                // name, or an empty string when none is found.
                string expression = string.Format("subquery(SPSAssetClassBase as a, a[{0}], a.ID = base.ConfigurationItems.T(SPSAssetClassBase).ID) as AssetName",
                    SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase", "DisplayExpression"));
                FragmentRequestBase frq = new FragmentRequestBase(SVMConst.MetaNameForSPSActivityClassBase, ColumnSelectOption.Expresssions, expression);
                frq.Where = string.Format("UsedInTypeSVMChangeRequestType = '{0}'", this.ChangeID);
                frq.Load();
                DataTable dt = frq.DataSet.Tables[0];
                string assetName = string.Empty;
                foreach (DataRow dr in dt.Rows) {
                    assetName = DataHelper.GetRowValue<string>(dr, "AssetName");
                    if (!string.IsNullOrEmpty(assetName)) return assetName;
                }
                return assetName;
            }
        }
        



        protected override void OnInit(EventArgs e)
        {
            // The handler shows the journal section only when the bound list has entries.
            this.JournalItems.DataBound += this.JournalItems_DataBound;
            base.OnInit(e);
        }

        void JournalItems_DataBound(object sender, EventArgs e)
        {
            JournalEntryList lstEntries = sender as JournalEntryList;
            if (lstEntries != null) {
                // Both the journal section and the duplicate buttons row are visible only when at
                // least one journal entry was bound.
                this.JournalSection.Visible = this.DuplicateButtonsRow.Visible = ((Collection<Valnonex.Web.UI.Controls.Journal.JournalEntryItem>)lstEntries.Items).Count > 0;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Uses the ChangeID from view state, which is Guid.Empty if it was never set.
            attachmentsList.ObjectID = ChangeID;
            attachmentsList.ObjectTypeID = SVMConst.ChangeRequestTypeId;
            this.JournalItemsDataSource.ObjectId = this.ChangeID;
            this.JournalItemsDataSource.IsPortalMode = true;
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The closed-only row is removed from the output entirely for open changes.
            closedChangeOnlySection.Visible = IsClosed;
            if (attachmentsList.IsEmpty)
            {
                // The row is hidden with CSS rather than Visible = false, so it stays in the
                // markup; AdjustButtons passes its client ID to the upload script.
                attachmentsSection.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
            }

            if (IsClosed)
            {
                //Display KB Articles within details if has anz
                LoadKBArticles();
            }

            // Must run after binding, because it reads Initiator and AdminCostCenter straight from
            // _dataSourceRow.
            AdjustButtons();
            // The sanitized HTML gets its link targets adjusted by FixUrlTarget before it is
            // placed in the frames.
            FrameDescription.Html = UIHelper.FixUrlTarget(this.EncodedDescription);
            FrameSolution.Html = UIHelper.FixUrlTarget(this.EncodedSolution);
        }



        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // TicketNumber arrives HTML-encoded from GetDataString. The appended auto-decision
            // snippets refer to changeObjectID declared here.
            string startupJS = string.Format(@"var winTitle = '{0}'; 
                                              var changeObjectID = '{1}';",
                                              GetDataString("TicketNumber"), ChangeID);

            // Throws if the change class has no AttachedUsers attribute, which stops the page from
            // rendering.
            RegisterPopupVariables();

            // Auto-deciding happens only on the first GET of a decider view with a pending
            // approval task, so a postback never repeats it. An action of "decide" opens decider
            // view but adds no automatic call.
            if (!IsPostBack && IsDeciderView && this.HasActiveApprovalTask)
            {
                string action = Request.QueryString["Action"];
                if (!string.IsNullOrEmpty(action)) {
                    // This overload compares with the current culture, unlike the invariant
                    // comparison used in IsDeciderView.
                    if (string.Compare(action, "approve", ignoreCase: true) == 0) {
                        startupJS += @"talnerex.DOM.onReady(function() {DecideChange(true, [changeObjectID]);});";
                    }
                    else if (string.Compare(action, "decline", ignoreCase: true) == 0) {
                        startupJS += @"talnerex.DOM.onReady(function() {DecideChange(false, [changeObjectID]);});";
                    }
                }
            }

            PageHelper.RegisterStartupJS(this.Page, "ServiceDetailsStartupJS", startupJS);
        }

        /// <summary>
        /// Fixes SpsAttribute and ColumnLayoutTemplateName, then emits four global JavaScript
        /// variables named with the prefix "AttachedUsersId_". They hold the referenced class ID, a
        /// where clause, the layout template name and the header text.
        /// </summary>
        private void RegisterPopupVariables()
        {
            this.SpsAttribute = "AttachedUsers";
            this.ColumnLayoutTemplateName = "SPSUserClassBase_TextboxLink";

            string varNamePrefix = string.Format("{0}Id", this.SpsAttribute);

            if (!SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassId).Contains(this.SpsAttribute))
            {
                throw new Exception("The attribute was not found.");
            }

            var referencedClassId =
                SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassId)[this.SpsAttribute].ReferencedClassID;

            // Restricts the picker to users attached to this change.
            string whereClause = string.Format("AttachedActivities.[Expression-ObjectID] = '{0}'", this.ChangeID);

            var serviceDeskConfigAttributes = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;

            // When statuses are configured, a state filter is put in front. For example, "1,2"
            // gives "T(SPSCommonClassBase).State not in (1,2) AND AttachedActivities...". The
            // configured text is inserted verbatim.
            if (serviceDeskConfigAttributes.ExcludeUsersWhereStatusIn.Length > 0)
            {
                whereClause = string.Format("T(SPSCommonClassBase).State not in ({0}) AND {1}",
                                        serviceDeskConfigAttributes.ExcludeUsersWhereStatusIn, whereClause);
            }


            // Each registration key includes the prefix, so each variable is emitted once per page
            // for this control type.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SimpleObjectVariable_" + varNamePrefix,
                                                        String.Format("<script lang=\"jscript\">var {0}_ObjectClassID = \"{1}\";</script>", varNamePrefix, referencedClassId));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SimpleWhereVariable_" + varNamePrefix,
                                                        String.Format("<script lang=\"jscript\">var {0}_WhereClause = \"{1}\";</script>", varNamePrefix, whereClause.Replace("\"", "\\\"")));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SimpleColumnsLayoutTemplateVariable_" + varNamePrefix,
                                                        String.Format("<script lang=\"jscript\">var {0}_ColumnsLayoutTemplateName = \"{1}\";</script>", varNamePrefix, this.ColumnLayoutTemplateName));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SimpleHeaderVariable_" + varNamePrefix,
                                                        String.Format("<script lang=\"jscript\">var {0}_Header = \"{1}\";</script>", varNamePrefix, this.GetPageString("Label.AffectedUsers")));
        }

        public string SpsClass { get; set; }

        public string SpsAttribute { get; set; }

        public string ColumnLayoutTemplateName { get; set; }

        #region public string GetDataString(string propertyName)

        /// <summary>
        /// Both overloads pass _dataSourceRow to the three-argument base overload; this one
        /// HTML-encodes by default.
        /// </summary>
        public string GetDataString(string propertyName)
        {
            return this.GetDataString(propertyName, this._dataSourceRow, true);
        }

        #endregion

        public string GetDataString(string propertyName, bool encodeHtml)
        {
            return this.GetDataString(propertyName, this._dataSourceRow, encodeHtml);
        }

        private void LoadKBArticles()
        {
            // Builds "ArticleID: Subject", where ISNULL turns a missing part into an empty string,
            // e.g. "KB12" with no subject gives just "KB12".
            FragmentRequestBase fbKBArticle = new FragmentRequestBase("SVMKBArticleClassbase", ColumnSelectOption.Expresssions,
                                        @"ISNULL(ArticleID,'') + ISNULL(': ' + Subject,'') As DisplayString, [Expression-ObjectID] As ObjID");
            // Combines the link to this change with the common KB article filter from
            // SupportHelper.
            fbKBArticle.Where = string.Format("RelatedActivities.[Expression-ObjectID] = '{0}' AND {1}",
                                              this.ChangeID, SupportHelper.GetKBArticleBasicWhereExpression());

            fbKBArticle.Load();
            DataTable dtKBArticles = fbKBArticle.DataSet.Tables[0];
            // With no related articles, the whole KB row is dropped and no links are built.
            if (dtKBArticles.Rows.Count == 0)
            {
                this.kbArticlesRow.Visible = false;
                return;
            }

            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dtKBArticles.Rows)
            {
                Guid articleId = DataHelper.GetRowValue<Guid>(dr, "ObjID");
                string link = SupportHelper.GetKBArticleDetailsURL(this.Page, articleId,
                       Constants.TabulatorId_Support_KnowledgeBase, null);
                // Each article becomes a link followed by <br/>; only the display text is
                // HTML-encoded.
                sb.AppendFormat("<a href=\"{0}\">{1}</a><br/>", link, Server.HtmlEncode(Convert.ToString(dr["DisplayString"], CultureInfo.InvariantCulture)));
            }

            kbArticlesContainer.InnerHtml = sb.ToString();
        }

        private void AdjustButtons()
        {
            Guid initiatorId = DataHelper.GetRowValue<Guid>(_dataSourceRow, "Initiator");
            Guid currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            bool isCostCenterAdmin = _dataSourceRow["AdminCostCenter"] is Guid;
            // Modifying requires an open change and a user who is either the initiator or
            // administrator/delegator of its cost center. AdminCostCenter is non-null only in that
            // cost-center case, via the subquery in GetAdditionalColumns.
            bool canModify = !IsClosed && (currentUserId == initiatorId || isCostCenterAdmin);

            btnWithdraw.Visible = canModify;
            btnAddAttachments.OnClientClick = SupportHelper.GetTicketUploadAttachementScript(ChangeID, SVMConst.ChangeRequestTypeId,
                                                attachmentsList.ID, attachmentsSection.ClientID, null);
            // In decider view, comment and attachment buttons are hidden even for the initiator,
            // while withdraw still follows canModify.
            btnAddAttachments.Visible = canModify && !IsDeciderView;
            btnAddComment.Visible = canModify && !IsDeciderView;
            // Approve and decline appear only in decider view with a pending approval task.
            btnDecline.Visible = btnApprove.Visible = IsDeciderView && HasActiveApprovalTask;
            btnApprove.OnClientClick = ApproveChangeScript;
            btnDecline.OnClientClick = DeclineChangeScript;
            // Attachments can be edited exactly when the add-attachments button is visible.
            attachmentsList.ReadOnly = !btnAddAttachments.Visible;

            // Equal priorities do not clash: approve and decline need decider view, while comment
            // and attachments need its absence, so they are never visible together.
            Dictionary<PortalButton, int> buttonPriorities = new Dictionary<PortalButton, int>
            {
                { btnApprove, 1 },
                { btnDecline, 2 },
                { btnAddComment, 1 },
                { btnAddAttachments, 2 },
                { btnWithdraw, 3 },
                { btnBack, 4 }
            };
            ButtonsHelper.ColorButtonWithHighestPriority(buttonPriorities);
        }



        /// <summary>
        /// collects data for the selected change.
        /// </summary>
        /// <returns></returns>
        protected override string GetAdditionalColumns()
        {
            // Adds columns that the rest of the control reads. AssetName is an empty placeholder,
            // ApprovalTaskObjID backs HasActiveApprovalTask, and AffectedUsers and their count
            // come from subqueries. AdminCostCenter yields the cost-center ID only when the
            // current user, inserted as {2}, is its administrator or a delegator.
            string addColumns = SupportHelper.GetChangeAdditionalColumns() +
                string.Format(@",'' As AssetName, Recipient[{0}] as ClosedByString, {1} AS  ApprovalTaskObjID,
                                SUBQUERY(SPSCostCenterClassBase as CC, CC.ID, CC.ID = base.T(SPSCommonClassBase).CostCenter AND (CC.Administrator = '{2}' OR CC.Delegators.ID = '{2}')) AS AdminCostCenter,
subquery(SPSUserClassBase as user, user[{3}], user.AttachedActivities.ID = base.ID) as AffectedUsers, 
subquery(SPSUserClassBase as user, count(user.*), user.AttachedActivities.ID = base.ID) as AffectedUsersCount",
                    SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
                    HomePageHelper.GetChangeOpennedApprovalsExpressions(),
                    SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                    SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"));
            return addColumns;
        }

        protected override string GetWhereExpression()
        {
            List<string> wheres = new List<string>();

            bool isDeciderView = this.IsDeciderView;

            // Decider view combines the general change filter with an EXISTS check on open
            // approvals; otherwise the user's own-change filter applies.
            if (isDeciderView)
            {
                wheres.Add(SupportHelper.GetChangeGeneralWhereExpression());
                wheres.Add(string.Format("EXISTS({0})",
                                        HomePageHelper.GetChangeApprovalsExpressionsTemplate("base", true)));
            }
            else
            {
                wheres.Add(SupportHelper.GetUserChangeBasicWhereExpression());
            }
            // Both branches then narrow to this change, e.g. "A AND EXISTS(B) AND
            // UsedInTypeSVMChangeRequestType = '<id>'".
            wheres.Add(string.Format("UsedInTypeSVMChangeRequestType = '{0}'", this.ChangeID));
            return string.Join(" AND ", wheres.ToArray());
        }

        protected override void BindData(DataTable data)
        {
            // Exactly one row is required. Zero rows, several rows or null data are logged as a
            // warning and redirected to the portal home.
            if (data != null && data.Rows.Count == 1)
            {
                this._dataSourceRow = data.Rows[0];

                this.InitTotalCosts(this._dataSourceRow);
            }
            else
            {
                string message = string.Format("The Change with ID = {0} either does not exists or is not visable for the Current User. The Request is forwarded to Homepage", ChangeID);
                LogHelper.WriteLog(message, LogType.WARN);

                //if no valid change redirect to the homepage
                this.Page.Response.Redirect(this.ResolveClientUrl("~/Portal/"));
            }
        }

        private void InitTotalCosts(DataRow dataSourceRow)
        {
            // TotalCosts is parsed from its string form with a fallback of 0; only a positive
            // amount goes through currency conversion.
            decimal totalCosts = ConvertHelper.ParseDecimal(this.GetDataString("TotalCosts"), 0M);
            if (totalCosts > decimal.Zero)
            {
                //exchange to target currency if not already
                string totalCostsCurrencyCode = ConvertHelper.ParseString(dataSourceRow["TotalCostsCurrencyCode"], string.Empty);
                // Compared case-insensitively; an empty currency code also counts as different and
                // triggers the rate lookup.
                if (string.Compare(totalCostsCurrencyCode, SessionHelper.CurrentUserCurrency.CurrencyCode,
                                   StringComparison.OrdinalIgnoreCase) != 0)
                {
                    //call web service to rechive rate
                    var result = GenericServiceFactory.ExecuteRest<ICatalogService, ExchangeRateInfo>(
                        svc => svc.GetCurrencyRate(SessionHelper.CurrentUserCurrency.CurrencyCode, totalCostsCurrencyCode));

                    // The amount is multiplied by the returned rate, e.g. 100 at a rate of 1.1
                    // becomes 110.
                    totalCosts = totalCosts * result.Rate;
                }
            }
            this._totalCosts = totalCosts;
        }
    }  
}
