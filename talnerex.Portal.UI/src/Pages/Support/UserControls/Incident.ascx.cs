/*
 * Shows one incident ticket with its description, solution, journal, attachments, related
 * knowledge-base articles and action buttons. IncidentID is kept in view state and feeds the where
 * expression, the attachments list and the journal data source. BindData caches the row only when
 * exactly one row comes back. OnPreRender redirects to the portal root when no row was bound.
 * Otherwise it shows the closed-only parts, loads articles for closed tickets and sets the buttons
 * from the user's role and the ticket state. RegisterScripts writes client globals and an
 * UpdateTicketJournal wrapper that calls the static Ajax method of the same name after an upload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.Security;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Client.Common;

using talnerex.ServiceManager.Client;

using Valnonex.Web.UI.Controls;

using Ajax;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class Incident : DataBoundUserControl
    {
        #region Private members
        /// <summary>
        /// Set only when the query returned exactly one row. Otherwise it stays null, which empties
        /// the display properties and makes OnPreRender redirect.
        /// </summary>
        private DataRow _dataSourceRow;
        /// <summary>
        /// Closed flag, computed on first use. Once it holds a value it is not recomputed.
        /// </summary>
        private bool? _isClosed;
        #endregion

        protected AttachmentsList attachmentsList;
        protected HtmlTableRow closedIncidentOnlySection;
        protected HtmlGenericControl kbArticlesContainer;
        protected HtmlGenericControl buttonsContainer;
        protected HtmlTableRow kbArticlesRow;
        protected HtmlTableRow attachmentsSection;
        protected PortalButton btnBack;
        protected PortalButton btnRate;
        protected PortalButton btnWithdraw;
        protected PortalButton btnReopen;
        protected PortalButton btnAddComment;
        protected PortalButton btnAddAttachment;
        protected HtmlTable mainTable;
        protected HtmlTableCell DescriptionCell;
        protected talnerex.Portal.UI.UserControls.FrameDescription FrameDescription;
        protected talnerex.Portal.UI.UserControls.FrameDescription FrameSolution;
        protected HtmlTableRow JournalSection;
        protected HtmlTableRow DuplicateButtonsRow;
        protected Valnonex.Web.UI.Controls.JournalDataSource JournalItemsDataSource;
        protected Valnonex.Web.UI.Controls.JournalEntryList JournalItems;

        #region Properties

        protected override Guid ObjectClassId
        {
            get
            {
                return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
            }
        }

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public Guid TabulatorId
        {
            get
            {
                Guid result = Guid.Empty;
                BasePage page = this.Page as BasePage;
                if (page != null)
                {
                    result = page.TabulatorId;
                }
                return result;
            }
        }

        public Guid IncidentID
        {
            get
            {
                // Survives postbacks through view state. Anything that is not a Guid reads as
                // Guid.Empty.
                return (ViewState["IncidentID"] is Guid) ? (Guid)ViewState["IncidentID"] : Guid.Empty;
            }
            set
            {
                ViewState["IncidentID"] = value;
            }
        }

        public override PortalButton BackButton
        {
            get { return btnBack; }
        }

        protected bool IsClosed 
        {
            get 
            {
                if (!_isClosed.HasValue)
                {
                    if (_dataSourceRow != null)
                    {
                        // The unboxing cast needs an int in the State column. The ticket counts as
                        // closed only when State equals ActivityState.Closed.
                        _isClosed = (((int)_dataSourceRow["State"]) == (int)ActivityState.Closed);
                    }
                    else
                        _isClosed = false;
                }

                // A missing row is cached as not closed.
                return _isClosed.Value;
            }
        }

        protected string StateDisplayString
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    // State text is fetched with HTML encoding on.
                    string result = GetDataString("StateString");

                    if (IsClosed)
                    {
                        string reason = GetDataString("Reason");
                        if (!string.IsNullOrEmpty(reason))
                        {
                            // A closed ticket with state text S and reason R shows "S, <br/>R",
                            // with the reason on a new line.
                            result += ", <br/>" + reason;
                        }                        
                    }

                    return result;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// closing date or solution date
        /// </summary>
        protected string  CloseOrSolvedUntilLabel
        {
            get
            {
                if (_dataSourceRow != null)
                {
                    // Label and date use the same pair of names: Closed with ClosedDate for closed
                    // tickets, and SolvedUntil with SolutionPoint otherwise.
                    return GetPageString(IsClosed ? "Closed" : "SolvedUntil");
                }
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
                return string.Empty;
            }
        }

        protected string EncodedDescription
        {
            get
            {
                // Raw HTML is fetched without encoding, then passed through the sanitizer.
                return HtmlSanitizer.SanitizeHtml(GetDataString("DescriptionHTML", false));
            }
        }

        protected string EncodedSolution
        {
            get
            {
                string result = string.Empty;

                // Open tickets get an empty solution, and that empty text is what FrameSolution
                // receives.
                if (IsClosed)
                {
                    result = HtmlSanitizer.SanitizeHtml(GetDataString("SolutionHTML", false));
                }

                return result;
            }
        }

        public override Control ButtonsContainer
        {
            get
            {
                return buttonsContainer;
            }
        }

        #endregion Properties

        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            // Attached in OnInit, before the journal list binds its data.
            JournalItems.DataBound += new EventHandler(JournalItems_DataBound);

            base.OnInit(e);
        }

        private void JournalItems_DataBound(object sender, EventArgs e)
        {
            JournalEntryList items = sender as JournalEntryList;
            if (items != null)
            {
                // The journal section and the duplicate button row are shown together, only when
                // the list bound at least one entry.
                JournalSection.Visible = DuplicateButtonsRow.Visible = (items.Items.Count > 0);
            }
        }

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="EventArgs"></see> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Assigned before base.OnLoad, so the ids are in place when Load is raised for the
            // children.
            attachmentsList.ObjectID = IncidentID;
            attachmentsList.ObjectTypeID = SVMConst.IncidentTypeId;

            JournalItemsDataSource.ObjectId = IncidentID;
            // ConsiderArchivedData is also the withdrawn mode that AdjustButtons checks.
            JournalItemsDataSource.ConsiderArchivedData = ConsiderArchivedData;

            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Registers this class's static Ajax methods, such as UpdateTicketJournal, so client
            // script can call them.
            Ajax.Utility.RegisterTypeForAjax(typeof(Incident), this.Page);

            base.OnPreRender(e);

            // Runs after base.OnPreRender. Response.Redirect(string) ends the response, so the
            // steps below are not reached for a missing ticket.
            if (_dataSourceRow == null)
            {
                this.Page.Response.Redirect(this.ResolveClientUrl("~/Portal/"));
            }

            closedIncidentOnlySection.Visible = IsClosed;
            // An empty attachments section is hidden with CSS instead of Visible=false. It stays
            // rendered, and its client id is handed to the upload script in AdjustButtons.
            if (attachmentsList.IsEmpty)
            {
                attachmentsSection.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
            }

            if (IsClosed)
            {
                LoadKBArticles();

            }

            // Needs the bound row. The redirect above means a row exists whenever this line is
            // reached.
            this.AdjustButtons();

            FrameDescription.Html = UIHelper.FixUrlTarget(EncodedDescription);
            FrameSolution.Html = UIHelper.FixUrlTarget(EncodedSolution);
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // The ticket number is HTML-encoded by GetDataString and then JavaScript-escaped, so
            // it fits in the quoted string.
            string startupJScript = String.Format(@"var winTitle = '{0}'; var attachmentListControlId = '{1}';",
                Microsoft.JScript.GlobalObject.escape(GetDataString("TicketNumber") ) ,
                attachmentsList.ClientID);

            Utility.PageHelper.RegisterStartupJS(this.Page, "ServiceDetailsStartupJS", startupJScript);


            // Braces are doubled for string.Format. The generated function sends the incident id,
            // the type id and the uploaded file name, and always returns false.
            string script =
                String.Format(
                @" function UpdateTicketJournal(filename) {{
                            var res = Incident.UpdateTicketJournal('{0}', '{1}', filename);
                            if (res.error != null){{talnerex.Ajax.processError(res.error);}}
                            return false;}}",
                IncidentID, SVMConst.IncidentTypeId);
            Utility.PageHelper.RegisterClientScriptBlock(this.Page, "UpdateTicketJournal", script);

            RegisterPopupVariables();
        }

        private void RegisterPopupVariables()
        {
            // Fixes the popup to the AttachedUsers attribute and the user text-box layout,
            // overwriting any values set from outside.
            SpsAttribute = "AttachedUsers";
            ColumnLayoutTemplateName = "SPSUserClassBase_TextboxLink";


            // Gives the prefix "AttachedUsersId" used in every client variable name below.
            string idAttribute = string.Format("{0}Id", SpsAttribute);

            // Throws if the incident class has no AttachedUsers attribute.
            if (!SPSDataEngineSchemaReader.ClassAttributeCollection(ObjectClassId).Contains(SpsAttribute))
            {
                throw new Exception("The attribute was not found.");
            }

            // The popup lists objects of the class that AttachedUsers refers to.
            Guid refferedClassId = SPSDataEngineSchemaReader.ClassAttributeCollection(ObjectClassId)[SpsAttribute].ReferencedClassID;

            // Limits the popup to users already attached to this incident.
            string whereClause = string.Format("AttachedActivities.[Expression-ObjectID] = '{0}'", IncidentID);

            GlobalConfiguration.ServiceDeskConfigurationAttributes configuration = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
            // When the configuration lists excluded states, they are put in front as a "not in"
            // filter. The list text is inserted exactly as it comes from configuration.
            if (configuration.ExcludeUsersWhereStatusIn.Length > 0)
            {
                whereClause = string.Format("T(SPSCommonClassBase).State not in ({0}) AND {1}",
                    configuration.ExcludeUsersWhereStatusIn, whereClause);
            }

            // Four script blocks, each keyed by a name plus the id prefix. ClientScriptManager
            // ignores a second registration with the same type and key.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SimpleObjectVariable_" + idAttribute,
                string.Format("<script lang=\"jscript\">var {0}_ObjectClassID = \"{1}\";</script>", idAttribute,
                refferedClassId));
            // Double quotes are backslash-escaped so the clause fits inside the JavaScript string
            // literal.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SimpleWhereVariable_" + idAttribute,
                            string.Format("<script lang=\"jscript\">var {0}_WhereClause = \"{1}\";</script>", idAttribute,
                            whereClause.Replace("\"", "\\\"")));
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SimpleColumnsLayoutTemplateVariable_" + idAttribute,
             string.Format("<script lang=\"jscript\">var {0}_ColumnsLayoutTemplateName = \"{1}\";</script>", idAttribute,
                ColumnLayoutTemplateName));
            // The header variable holds the localized affected-users label, inserted without
            // escaping.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SimpleHeaderVariable_" + idAttribute,
                string.Format("<script lang=\"jscript\">var {0}_Header = \"{1}\";</script>", idAttribute, GetPageString("Label.AffectedUsers")));

        }
        #endregion Event Handlers

        #region Public Methods

        public string SpsClass { get; set; }
        public string SpsAttribute { get; set; }
        public string ColumnLayoutTemplateName { get; set; }

        public string GetDataString(string propertyName)
        {
            // Reads from the cached row with HTML encoding on.
            return GetDataString(propertyName, _dataSourceRow, true);
        }

        public string GetDataString(string propertyName, bool encodeHtml)
        {
            return GetDataString(propertyName, _dataSourceRow, encodeHtml);
        }

        #endregion Public Methods

        #region Protected Methods

        private void LoadKBArticles()
        {
            // Builds a display string from ArticleID and Subject. ArticleID A and Subject S give
            // "A: S". A null subject gives just "A", and a null id gives ": S".
            FragmentRequestBase articlesRequest = new FragmentRequestBase("SVMKBArticleClassbase", ColumnSelectOption.Other,
                "ISNULL(ArticleID,'') + ISNULL(': ' + Subject,'') As DisplayString, [Expression-ObjectID] As ObjID");
            // Only articles linked to this incident that also pass the basic knowledge-base
            // filter.
            articlesRequest.Where = string.Format("RelatedActivities.[Expression-ObjectID] = '{0}' AND {1}", IncidentID
                , SupportHelper.GetKBArticleBasicWhereExpression());
            articlesRequest.Load();

            DataTable articlesTable = articlesRequest.DataSet.Tables[0];

            // With no articles the whole row is hidden.
            if (articlesTable.Rows.Count == 0)
            {
                kbArticlesRow.Visible = false;
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                foreach (DataRow row in articlesTable.Rows)
                {
                    Guid articleId = row.GetRowValue<Guid>("ObjID");
                    string detailsUrl = SupportHelper.GetKBArticleDetailsURL(this.Page, articleId, Utility.Constants.TabulatorId_Support_KnowledgeBase);

                    // The display text is HTML-encoded; the URL is inserted as it comes from
                    // SupportHelper.
                    sb.AppendFormat(@"<a href=""{0}"">{1}</a><br/>", detailsUrl, HttpUtility.HtmlEncode(Convert.ToString(row["DisplayString"])));
                }

                kbArticlesContainer.InnerHtml = sb.ToString();
            }
        }

        private void AdjustButtons()
        {
            // Archived data means withdrawn mode. It hides every action button this method sets;
            // Back is left as it is.
            bool withdrawnMode = ConsiderArchivedData;

            bool disableReopening = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableTicketReopening;

            // we just check whether user is an initiator for the request, cause 'read-only' mode disables all buttons anyway
            Guid initiatorFragmentId = _dataSourceRow.GetRowValue<Guid>("Initiator");
            Guid currentUserFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            bool isInitiator = (currentUserFragmentId == initiatorFragmentId);

            // check if you are an affected user
            DataTable affectedUsers = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSActivityClassBase2SPSUserClassBase"), "ID",
                string.Format("AttachedActivities = '{0}' AND AttachedUsers = '{1}'",
                _dataSourceRow.GetRowValue<Guid>("ID"), currentUserFragmentId));
            // Any relation row between this activity and the current user makes the user an
            // affected user.
            bool isAffectedUser = (affectedUsers.Rows.Count > 0);

            bool isUserAllowedToAddCommen = (isInitiator || isAffectedUser);

            // For a non-archived ticket: a closed one shows Reopen (unless reopening is disabled)
            // and Rate (when AllowRating parses to 1). An open one shows Withdraw to the initiator
            // when configuration allows it, and Comment and Attachment to the initiator or
            // affected users.
            btnReopen.Visible = !withdrawnMode && IsClosed && !disableReopening;
            btnWithdraw.Visible = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowWithdrawIncident && !withdrawnMode && isInitiator && !IsClosed;
            btnRate.Visible = !withdrawnMode && IsClosed && (ConvertHelper.ParseInt(_dataSourceRow["AllowRating"], 0) == 1);
            btnAddComment.Visible = !withdrawnMode && isUserAllowedToAddCommen && !IsClosed;
            btnAddAttachment.Visible = !withdrawnMode && isUserAllowedToAddCommen && !IsClosed;

            string callbackOnClose = @"if (fileName.length > 0)UpdateTicketJournal(fileName); ";
            // The callback text calls UpdateTicketJournal with the file name whenever one was
            // uploaded. The section's client id lets the script reach the CSS-hidden attachments
            // row.
            btnAddAttachment.OnClientClick = SupportHelper.GetTicketUploadAttachementScript(IncidentID, SVMConst.IncidentTypeId, attachmentsList.ID, attachmentsSection.ClientID, callbackOnClose);

            // Attachments are read-only on closed tickets and for users who are neither the
            // initiator nor an affected user.
            attachmentsList.ReadOnly = !isUserAllowedToAddCommen || IsClosed;

            // Ranks run from Rate (1) to Back (6), and ColorButtonWithHighestPriority chooses the
            // button to color from these ranks.
            Dictionary<PortalButton, int> buttons = new Dictionary<PortalButton, int>() { 
                            {btnRate,1},{btnReopen          ,2},{btnAddComment,3},{btnAddAttachment,4},
                            {btnWithdraw,5},{btnBack,6}};
            ButtonsHelper.ColorButtonWithHighestPriority(buttons);
        }

        /// <summary>
        /// Builds the edit-page URL with IncidentID taken from the row's object id. An empty id
        /// leaves the query empty, so the URL ends in a bare "?".
        /// </summary>
        private string GetEditIncidentUrl()
        {
            string result = this.ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");
            Guid incidentId = _dataSourceRow.GetRowValue<Guid>("Expression-ObjectID");
            List<string> parameters = new List<string>();
            if (incidentId != Guid.Empty)
            {
                parameters.Add(string.Format("IncidentID={0}", incidentId));
            }
            result = string.Format("{0}?{1}", result, string.Join("&", parameters.ToArray()));
            return result;
        }

        protected override string GetAdditionalColumns()
        {
            // Adds the asset display name, the closer's name, the affected users' display text and
            // their count through subqueries. The user display expression from the schema is used
            // twice, as argument {1}.
            return SupportHelper.GetIncidentAdditionalColumns() +
                string.Format(",T(SPSActivityClassIncident).Asset[{0}] As AssetName, Recipient[{1}] as ClosedByString, \r\n" +
                "subquery(SPSUserClassBase as user, user[{1}], user.AttachedActivities.ID = base.ID) as AffectedUsers, \r\n" +
                "subquery(SPSUserClassBase as user, count(user.*), user.AttachedActivities.ID = base.ID) as AffectedUsersCount",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"));
        }

        protected override string GetWhereExpression()
        {
            // Basic incident filter, narrowed to this incident's id.
            return SupportHelper.GetIncidentBasicWhereExpression() + 
                string.Format(" AND UsedInTypeSPSActivityTypeIncident = '{0}'", IncidentID);
        }

        protected override void BindData(DataTable data)
        {
            // Zero rows or more than one row leave _dataSourceRow null, which leads to the
            // redirect in OnPreRender.
            if (data != null && data.Rows.Count == 1)
            {
                _dataSourceRow = data.Rows[0];
            }
        }

        /// <summary>
        /// Updates journal
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static bool UpdateTicketJournal(string ticketId, string ticketTypeId, string fileName)
        {
            try
            {
                // An empty file name returns false and adds no journal entry.
                if (String.IsNullOrEmpty(fileName)) return false;
                // Both ids are parsed from strings, so a malformed id throws and ends up in the
                // catch below. The creator is the session's current user.
                var entry = new Valnonex.Contracts.Platform.Journal.JournalEntry(new Guid(ticketId), new Guid(ticketTypeId), (int)Valnonex.Contracts.Platform.Journal.JournalEntryType.AttachmentsUploaded) { Creator = Utility.SessionHelper.CurrentUserID };
                entry.Parameters.AddStringParameter("attachments", fileName);
                Valnonex.BizLogic.Common.Journal.JournalManager.AddJournalEntry(entry);
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message and reported to the client as false.
                Utility.LogHelper.WriteFormat(Utility.LogType.ERROR, "Error on adding the entry to journal in Portal: " + ex.Message);
                return false;
            }
            return true;
        }
        #endregion Protected Methods
    }
}
