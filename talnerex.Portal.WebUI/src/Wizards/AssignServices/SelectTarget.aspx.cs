/*
 * Lets the user pick what will receive one ordered service: an account, a computer, a target
 * service or a mobile device. On the first request OnLoad copies query-string settings and the
 * where clauses passed in session into view state, so postbacks keep them. On every request it
 * reads the target type and any preselected IDs from the query string and shows the matching rows.
 * For each visible kind it asks the order service for filter clauses and defaults, then sets each
 * text-box link's filter and selection. GetTargetClassID turns a targeting record into its
 * computer or account row ID, and the session-data members serve ISessionDataContainer for the
 * current user.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Forms;
using Guid = System.Guid;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
    /// <summary>
    /// Dialog that chooses the account, computer, service or mobile device receiving one ordered
    /// service; settings from the query string are kept in view state.
    /// </summary>
    public class SelectTarget : BaseWebForm, ISessionDataContainer
    {
        /// <summary>
        /// One link control per target kind; OnLoad sets WhereClause to limit what can be picked
        /// and ReferencedFragmentID to preselect a value.
        /// </summary>
        protected TextBoxLink AccountTBL;
        protected TextBoxLink ComputerTBL;
        protected TextBoxLink ServiceTBL;
        protected TextBoxLink MobileTBL;

        /// <summary>
        /// Title rows shown together with the value rows below, chosen by the target type and
        /// ShowTargetServiceSelection.
        /// </summary>
        protected HtmlTableRow AccountTitleRow;
        protected HtmlTableRow ComputerTitleRow;
        protected HtmlTableRow ServiceTitleRow;
        protected HtmlTableRow MobileTitleRow;

        protected HtmlTableRow AccountRow;
        protected HtmlTableRow ComputerRow;
        protected HtmlTableRow ServiceRow;
        protected HtmlTableRow MobileRow;

        /// <summary>
        /// Of these separators, OnLoad switches on only CompSeparatorRow, and only for the All
        /// target type.
        /// </summary>
        protected HtmlTableRow CompSeparatorRow;
        protected HtmlTableRow ServiceSeparatorRow;
        protected HtmlTableRow MobileSeparatorRow;

        protected HtmlTableRow DisableIdenticalInstancesNoticeRow;

        /// <summary>
        /// OnLoad shrinks this column to zero width when only one target kind is offered.
        /// </summary>
        protected HtmlGenericControl ColRadioColumn;

        /// <summary>
        /// These radio buttons record which kind is chosen; each preselection branch in OnLoad
        /// checks its own button and unchecks the others.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton RadioButtonAccount;
        protected System.Web.UI.WebControls.RadioButton RadioButtonComputer;
        protected System.Web.UI.WebControls.RadioButton RadioButtonService;
        protected System.Web.UI.WebControls.RadioButton RadioButtonMobile;

        /// <summary>
        /// For computers and accounts, the checkbox chooses between the broad ShowAllWhereClause
        /// and the narrower InitialWhereClause.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox ShowAllComputers;
        protected System.Web.UI.WebControls.CheckBox ShowAllAccounts;
        protected System.Web.UI.WebControls.CheckBox ShowAllServices;
        protected System.Web.UI.WebControls.CheckBox ShowAllMobileDevices;

        /// <summary>
        /// OnLoad shows this row only when UseSameTarget is true.
        /// </summary>
        protected HtmlTableRow UseSameTargetRow;

        /// <summary>
        /// These properties are read from the query string only on the first request, so later
        /// postbacks use the view state copy even if the URL differs.
        /// </summary>
        protected String ServiceName
        {
            get
            {
                // An empty string is returned when nothing was stored yet.
                return GetViewStateValue("ServiceName", string.Empty);
            }
            set
            {
                SetViewStateValue("ServiceName", value);
            }
        }

        /// <summary>
        /// Sent only in the computer target request; the account and mobile requests leave it
        /// unset.
        /// </summary>
        protected bool IgnoreAudienceSettings
        {
            get
            {
                return GetViewStateValue("IgnoreAudienceSettings", false);
            }

            set
            {
                SetViewStateValue("IgnoreAudienceSettings", value);
            }
        }

        /// <summary>
        /// Identifies the ordered service: it keys the session where clauses, goes into every
        /// target request and is used to read AllowIdenticalInstances.
        /// </summary>
        protected Guid ServiceId
        {
            get
            {
                return GetViewStateValue("ServiceId", Guid.Empty);
            }
            set
            {
                SetViewStateValue("ServiceId", value);
            }
        }

        /// <summary>
        /// Sent as TopParentServiceId in the computer request only.
        /// </summary>
        protected Guid TopCombinedServiceId
        {
            get
            {
                return GetViewStateValue("TopCombinedServiceId", Guid.Empty);
            }
            set
            {
                SetViewStateValue("TopCombinedServiceId", value);
            }
        }

        /// <summary>
        /// Sent as OrderRecipient in the computer, account and mobile requests.
        /// </summary>
        protected Guid RecipientId
        {
            get
            {
                return GetViewStateValue("RecipientId", Guid.Empty);
            }
            set
            {
                SetViewStateValue("RecipientId", value);
            }
        }

        /// <summary>
        /// Controls only whether UseSameTargetRow is visible.
        /// </summary>
        protected bool UseSameTarget
        {
            get
            {
                return GetViewStateValue("UseSameTarget", false);
            }
            set
            {
                SetViewStateValue("UseSameTarget", value);
            }
        }

        /// <summary>
        /// When true, the service rows are shown and the radio column keeps its width.
        /// </summary>
        protected bool ShowTargetServiceSelection
        {
            get
            {
                return GetViewStateValue("ShowTargetServiceSelection", false);
            }
            set
            {
                SetViewStateValue("ShowTargetServiceSelection", value);
            }
        }

        /// <summary>
        /// Null when none was passed; OnLoad ANDs it into the computer and account filters, or uses
        /// "1=1" when it is empty.
        /// </summary>
        protected string TargetWhereClause
        {
            get
            {
                return GetViewStateValue("TargetWhereClause", (string)null);
            }
            set
            {
                SetViewStateValue("TargetWhereClause", value);
            }
        }

        /// <summary>
        /// Assigned as-is to ServiceTBL.WhereClause on the first request.
        /// </summary>
        protected string ServiceWhereClause
        {
            get
            {
                return GetViewStateValue("ServiceWhereClause", (string)null);
            }
            set
            {
                SetViewStateValue("ServiceWhereClause", value);
            }
        }
        
        protected override void OnLoad(EventArgs e)
        {
            var qs = Page.Request.QueryString;

            if (!IsPostBack)
            {
                // Each parse helper falls back to the given default, so a missing parameter leaves
                // an empty string, Guid.Empty or false in view state.
                ServiceName = ConvertHelper.ParseString(qs["Name"], string.Empty);
                RecipientId = ConvertHelper.ParseGuid(qs["RecipientId"], Guid.Empty);
                ServiceId = ConvertHelper.ParseGuid(qs["ServiceId"], Guid.Empty);
                IgnoreAudienceSettings = ConvertHelper.ParseBool(qs["IgnoreAudienceSettings"], false);
                TopCombinedServiceId = ConvertHelper.ParseGuid(qs["TopCombinedServiceId"], Guid.Empty);
                UseSameTarget = ConvertHelper.ParseBool(qs["UseSameTarget"], false);
                ShowTargetServiceSelection = ConvertHelper.ParseBool(qs["ShowTargetService"], false);
                // Where clauses are passed in session keyed by the service ID and deleted once
                // read, so each value is used once; afterwards only view state holds it.
                TargetWhereClause = SessionManagerHelper.GetValue<string>(AssignServicesInfo.UsedAsTargetWhereExpressionCollectionKey,ServiceId.ToString("D"));
                SessionManagerHelper.Delete<string>(AssignServicesInfo.UsedAsTargetWhereExpressionCollectionKey, ServiceId.ToString("D"));
                ServiceWhereClause = SessionManagerHelper.GetValue<string>(AssignServicesInfo.UsedAsTargetServiceWhereExpressionCollectionKey, ServiceId.ToString("D"));
                SessionManagerHelper.Delete<string>(AssignServicesInfo.UsedAsTargetServiceWhereExpressionCollectionKey, ServiceId.ToString("D"));
            }

            // These are read from the query string on every request, postbacks included.
            ServiceTargetType targetType = (ServiceTargetType) ConvertHelper.ParseInt(qs["TargetType"]);
            Guid selectedTargetID = ConvertHelper.ParseGuid(qs["TargetID"], Guid.Empty);
            Guid selectedTargetServiceId = ConvertHelper.ParseGuid(qs["TargetServiceID"], Guid.Empty);

            // A preselected target or target service counts as an explicit choice and suppresses
            // every automatic default below.
            bool hasPreselectedTargetValue = selectedTargetID != Guid.Empty;
            bool hasPreselectedTargetServicseValue = selectedTargetServiceId != Guid.Empty;
                
            // True when either ID was passed; the computer and account branches test it before
            // applying their own defaults.
            bool preselectedValue = hasPreselectedTargetValue || hasPreselectedTargetServicseValue;
            // Becomes true once more than one choice is offered, either through the All type or
            // through target service selection.
            bool groupOptionVisible = false;

            // A target type other than these three changes none of the rows or buttons here.
            switch (targetType)
            {
                case ServiceTargetType.Account:
                    RadioButtonAccount.Checked = true;
                    AccountTitleRow.Visible = true;
                    AccountRow.Visible = true;
                    break;
                case ServiceTargetType.Computer:
                    RadioButtonComputer.Checked = true;
                    ComputerTitleRow.Visible = true;
                    ComputerRow.Visible = true;
                    break;
                // With both kinds offered, computer is checked unless account already is.
                case ServiceTargetType.All:
                    RadioButtonComputer.Checked = !RadioButtonAccount.Checked;
                    AccountTitleRow.Visible = true;
                    AccountRow.Visible = true;
                    ComputerTitleRow.Visible = true;
                    ComputerRow.Visible = true;
                    CompSeparatorRow.Visible = true;
                    groupOptionVisible = true;
                    break;
            }

            // Target service selection also needs the radio column because it is one more choice.
            if (ShowTargetServiceSelection)
            {
                ServiceTitleRow.Visible = true;
                ServiceRow.Visible = true;
                groupOptionVisible = true;
            }

            // Every text box gets the same pale yellow background on every request.
            AccountTBL.TextBox.BackColor = Color.FromArgb(255, 255, 205);
            ComputerTBL.TextBox.BackColor = Color.FromArgb(255, 255, 205);
            ServiceTBL.TextBox.BackColor = Color.FromArgb(255, 255, 205);
            MobileTBL.TextBox.BackColor = Color.FromArgb(255, 255, 205);

            // The target type is looked up only when a target was preselected; otherwise both
            // specific IDs stay empty.
            Guid selectedTargetTypeId = hasPreselectedTargetValue
                ? ConvertHelper.ParseGuid(ClassReader.GetValue("SPSTargetingClassTarget", selectedTargetID, "T(SPSCommonClassBase).TypeID"), Guid.Empty)
                : Guid.Empty;

            Guid selectedComputerId = Guid.Empty;
            Guid selectedAccountId = Guid.Empty;

            if(hasPreselectedTargetValue)
            {
                // If the record's type is neither computer nor account, both IDs stay empty and no
                // account or computer preselection is applied.
                if (selectedTargetTypeId == PortalConsts.ComputerTypeID)
                {
                    selectedComputerId = GetTargetClassID(selectedTargetID, "SPSComputerClassBase");
                }

                if (selectedTargetTypeId == PortalConsts.AccountTypeID)
                {
                    selectedAccountId = GetTargetClassID(selectedTargetID, "SPSAccountClassBase");
                }
            }

            Guid serviceId = selectedTargetServiceId;

            // Sent as CurrentUser in the account request.
            Guid userFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            // "1=1" keeps the combined AND clauses valid when no target where clause was passed.
            var whereExpression = string.IsNullOrEmpty(TargetWhereClause) ? "1=1" : TargetWhereClause;

            if (ComputerTitleRow.Visible)
            {
                // The computer request carries audience and top-parent settings, which the other
                // requests leave unset.
                RequestTargetInfo requestTargetInfo = new RequestTargetInfo
                                                          {
                                                              ServiceId = ServiceId,
                                                              OrderRecipient = RecipientId,
                                                              IngoreAudienceSettings = IgnoreAudienceSettings,
                                                              TopParentServiceId = TopCombinedServiceId
                                                          };

                ComputerTargetInfo computerTargetInfo = PortalServices.GetOrderService().GetComputerTargetInfo(requestTargetInfo);

                // Needed by the direct loads below that test the incident computer and count the
                // initial list.
                Guid computerClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase");

                // The checkbox switches between the broad and the initial clause; the passed
                // clause always narrows the result.
                ComputerTBL.WhereClause = "(" + (ShowAllComputers.Checked ? computerTargetInfo.ShowAllWhereClause : computerTargetInfo.InitialWhereClause) + ") AND (" + whereExpression + ")";

                // Defaults are applied only on the first request so a user's later choice is not
                // overwritten.
                if (!IsPostBack)
                {
                    // A preselected computer takes priority and makes the computer radio button
                    // the only one checked.
                    if (hasPreselectedTargetValue && selectedComputerId != Guid.Empty)
                    {
                        ComputerTBL.ReferencedFragmentID = selectedComputerId;
                        RadioButtonAccount.Checked = false;
                        RadioButtonService.Checked = false;
                        RadioButtonComputer.Checked = true;
                    }
                    else if (!preselectedValue)
                    {
                        // The incident computer counts only when nothing was preselected, and it
                        // must pass the ShowAllWhereClause filter to be used.
                        var currentComputerID = ConvertHelper.ParseGuid(qs["IncidentComputerId"], Guid.Empty);

                        if (currentComputerID != Guid.Empty)
                        {
                            DataTable currentComputer = FragmentRequestBase.SimpleLoad(computerClassId, "ID",
                                                                                       $"{computerTargetInfo.ShowAllWhereClause} AND ID = '{currentComputerID}'");
                            // Exactly one row must match; no row means the computer is out of
                            // scope.
                            if (currentComputer.Rows.Count == 1)
                            {
                                ComputerTBL.ReferencedFragmentID = currentComputerID;
                            }
                        }

                        // Runs when no incident computer was given or it did not match. For
                        // example, if InitialWhereClause matches one computer it is selected; if
                        // it matches two, the field stays empty.
                        if (ComputerTBL.ReferencedFragmentID == Guid.Empty)
                        {
                            DataTable computerIds = FragmentRequestBase.SimpleLoad(computerClassId, "ID", computerTargetInfo.InitialWhereClause);
                            // Preselection happens only when the list has exactly one computer;
                            // with several the user must choose.
                            if (computerIds.Rows.Count == 1)
                            {
                                // The ID column is read by casting it to Guid.
                                ComputerTBL.ReferencedFragmentID = (Guid) (computerIds.Rows[0]["ID"]);
                            }
                        }
                    }
                }
            }

            if (AccountRow.Visible)
            {
                // Only the service, current user and recipient are sent; audience and top-parent
                // values stay at their defaults.
                RequestTargetInfo requestTargetInfo = new RequestTargetInfo
                                                          {// IngoreAudienceSettings always false - audience screening must match in every case
                                                              ServiceId = ServiceId, CurrentUser = userFragmentId, OrderRecipient = RecipientId
                                                          };

                AccountTargetInfo accountTargetInfo = PortalServices.GetOrderService().GetAccountTargetInfo(requestTargetInfo);

                if (!IsPostBack)
                {
                    // A preselected account takes priority and makes the account radio button the
                    // only one checked.
                    if (hasPreselectedTargetValue && selectedAccountId != Guid.Empty)
                    {
                        AccountTBL.ReferencedFragmentID = selectedAccountId;
                        RadioButtonComputer.Checked = false;
                        RadioButtonService.Checked = false;
                        RadioButtonAccount.Checked = true;
                    }
                    else if ((!preselectedValue) && accountTargetInfo.FillTarget)
                    {
                        // The service's default account is used only when nothing was preselected
                        // and the service reports FillTarget.
                        AccountTBL.ReferencedFragmentID = accountTargetInfo.DefaultAccountBaseFragmentId;
                    }
                }

                // Unlike the computer filter, this is built after the default is chosen. For
                // example, with ShowAll unchecked, an initial clause X and no passed clause, the
                // result is "(X) AND (1=1)".
                AccountTBL.WhereClause = $"({(ShowAllAccounts.Checked ? accountTargetInfo.ShowAllWhereClause : accountTargetInfo.InitialWhereClause)}) AND ({whereExpression})";
            }

            // Unlike the account and computer rows, the default device is applied on every
            // request.
            if (MobileRow.Visible)
            {
                // The mobile request sends only the service and recipient.
                RequestTargetInfo requestTargetInfo = new RequestTargetInfo
                {
                                                              ServiceId = ServiceId,
                                                              OrderRecipient = RecipientId
                                                          };

                MobileTargetInfo mobileTargetInfo = PortalServices.GetOrderService().GetMobileTargetInfo(requestTargetInfo);

                // The mobile filter is used as returned, without the passed target clause and
                // without a show-all choice.
                MobileTBL.WhereClause = mobileTargetInfo.InitialWhereClause;

                // transparently auto-fill mobile - select the default mobile device (if available)
                if (mobileTargetInfo.DefaultMobile != Guid.Empty)
                {
                    // Because this also runs on postbacks, a non-empty default sets the referenced
                    // device again on each request.
                    MobileTBL.ReferencedFragmentID = mobileTargetInfo.DefaultMobile;
                }
            }

            // The service clause is set only on the first request and relies on the control
            // keeping it across postbacks.
            if (ServiceRow.Visible && !IsPostBack)
            {
                // A preselected target service makes the service radio button the only one
                // checked.
                if(hasPreselectedTargetServicseValue && serviceId != Guid.Empty)
                {
                    ServiceTBL.ReferencedFragmentID = serviceId;
                    RadioButtonAccount.Checked = false;
                    RadioButtonComputer.Checked = false;
                    RadioButtonService.Checked = true;
                }

                // A null ServiceWhereClause is passed through unchanged.
                ServiceTBL.WhereClause = ServiceWhereClause;
            }

            // The cast requires the service to have a non-null integer value; 0 shows a notice
            // that identical instances are disabled.
            int allowIdenticalInstances = (int)ClassReader.GetValue(PortalConsts.ServiceClassBaseID, ServiceId, "AllowIdenticalInstances");

            // The notice appears only for 0; any other value hides it.
            DisableIdenticalInstancesNoticeRow.Visible = allowIdenticalInstances == 0;

            UseSameTargetRow.Visible = UseSameTarget;

            // With a single target kind, the radio column is shrunk to zero width.
            if(!groupOptionVisible)
            {
                // The radio buttons remain in the markup; only the column's width is set to zero.
                ColRadioColumn.Style[HtmlTextWriterStyle.Width] = "0px";
            }

            // Runs last, so handlers attached to the page's Load event see the controls already
            // configured.
            base.OnLoad(e);
        }

        private static Guid GetTargetClassID(Guid targetID, string className)
        {
            // Reads the ID of the related class row from the targeting record; a missing or
            // unparsable value gives Guid.Empty.
            string column = $"T({className}).ID";
            // For className SPSComputerClassBase the column path is T(SPSComputerClassBase).ID,
            // read from the given targeting record.
            return ConvertHelper.ParseGuid(ClassReader.GetValue("SPSTargetingClassTarget", targetID, column), Guid.Empty);
        }

        public T GetSessionData<T>(string key)
        {
            // Delegates to the shared helper with ObjectSessionID as the owner key, so the value
            // read is scoped to the current user rather than this page.
            return SessionDataContainerHelper.GetSessionData<T>(ObjectSessionID, key);
        }

        public T SetSessionData<T>(string key, T sessionData)
        {
            // Stores the value under the current user's ID and returns whatever the helper
            // returns.
            return SessionDataContainerHelper.SetSessionData(ObjectSessionID, key, sessionData);
        }

        /// <summary>
        /// Session data is stored per logged-in user fragment, so all open dialogs of one user
        /// share it.
        /// </summary>
        public Guid ObjectSessionID
        {
            get
            {
                return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }
        }
    }
}
