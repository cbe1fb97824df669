/*
 * Lets an approver approve or decline change approvals from the browser. RegisterScripts emits the
 * control's unique id, the action enum as a JavaScript object and the localized progress and error
 * texts, then registers this type so its AjaxMethod statics can be called from script. Client code
 * can call GetChangeNames to turn change ids into display names. It then posts the decision as
 * JSON to SubmitDecideRequest, which deserializes it into ApproveDeclineChangeParams and sends one
 * approval decision to the change service for each affected change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using Microsoft.JScript;
using Ajax;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    /// <summary>
    /// Contains the parameters that go to server 
    /// in order to call web method
    /// @see ApproveDeclineChangePopups.SubmitDecideRequest
    /// </summary>
    public class ApproveDeclineChangeParams
    {
        /// <summary>
        /// Selects the branch in DoApproveDecline; ChangeIDs and Reason start as an empty array and
        /// an empty string.
        /// </summary>
        public ApproveDeclineChangeAction Action;
        public Guid[] ChangeIDs = new Guid[0];
        public string Reason = string.Empty;
    }

    public partial class ApproveDeclineChangePopups : BaseUserControl
    {
        public override HtmlTable MainTableControl
        {
            // The control has no main table of its own.
            get { return null; }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(this.Page, ResolveUrl("~/Portal/Pages/Homepage/UserControls/ApproveDeclineChangePopups.js"));
            // Each resource text goes through escape on the server and unescape in the browser, so
            // quotes or line breaks in translations cannot break the single-quoted JavaScript
            // literals.
            string javascript = string.Format(@"var controlUniqueID = '{0}'; var ApproveDeclineChangeAction = {1};
				var progressBarDeclineAllTitle = unescape('{2}'); var progressBarDeclineDescription = unescape('{3}');
				var progressbarDeclineChangeTitle = unescape('{4}');
				var progressBarApproveChangesTitle = unescape('{5}'); var progressBarApproveDescription = unescape('{6}');
				var progressBarApproveAllTitle = unescape('{7}');
				var textReasonForDecline = unescape('{8}');
				var textDeclineReasonIsMandatoryTitle = unescape('{9}');
				var textDeclineReasonIsMandatoryText = unescape('{10}');
				var textDeclineReasonSubmitButton = unescape('{11}');
				var changeNamesAreNotSpecifiedMessage = unescape('{12}');
				var changesAreNotSelectedMessage = unescape('{13}');
				",
            this.UniqueID, PageHelper.ConvertEnumToJsObject<ApproveDeclineChangeAction>(),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.DeclineAllChanges.Title")),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.DeclineChange.Description")),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.DeclineChange.Title")),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.ApproveChanges.Title")),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.ApproveChange.Description")),
            GlobalObject.escape(GRM.GetString(typeof(PortalButton), "ProgressBar.ApproveAllChange.Title")),
            GlobalObject.escape(GetPageString("ReasonForDecline")),
            GlobalObject.escape(GetPageString("Error.DeclineReasonIsMandatory.Title")),
            GlobalObject.escape(GetPageString("Error.DeclineReasonIsMandatory.Text")),
            GlobalObject.escape(GetPageString("Button.Decline")),
            GlobalObject.escape(GetPageString("ChangeNamesAreNotSpecified")),
            GlobalObject.escape(GetPageString("ChangesNotSelected")));

            PageHelper.RegisterStartupJS(this.Page, "ApproveDeclineChangePopupsStartupJS", javascript);

            // Without this registration the client could not call GetChangeNames or
            // SubmitDecideRequest.
            Ajax.Utility.RegisterTypeForAjax(typeof(ApproveDeclineChangePopups));
        }

#region Ajax related methods

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string[] GetChangeNames(string[] strChangeIds)
        {
            var entityName = "SVMActivityClassChange";

            // Ids are converted to Guids first; if none result, no query is made and an empty
            // array is returned.
            List<Guid> changeIds = PageHelper.ConvertStringsToGuidArray(strChangeIds);

            List<string> changeNames = new List<string>();

            if (changeIds.Count > 0)
            {
                // The fragment load runs inside an SPS business-logic security context.
                using (new SpsBizLogicSecurityContext())
                {
                    // Selects each change's object id and a computed ChangeName of ticket number,
                    // hyphen and subject, for example ticket "C1" and subject "Disk" give
                    // "C1-Disk".
                    FragmentRequestBase request = new FragmentRequestBase(entityName, ColumnSelectOption.ObjectID,
                        "T(SPSActivityClassBase).TicketNumber + '-' + T(SPSActivityClassBase).Subject as ChangeName");
                    request.Where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", changeIds);

                    request.Load();

                    foreach (DataRow dataRow in request.DataSet.Tables[0].Rows)
                    {
                        // A null name becomes an empty string; names come back in result-row order
                        // and are not matched back to the input ids.
                        string temp = ConvertHelper.ParseString(dataRow["ChangeName"], string.Empty);
                        changeNames.Add(temp);
                    }
                }
            }

            return changeNames.ToArray();
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void SubmitDecideRequest(string argumentsJson)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer();
            // The JSON from the client is deserialized into ApproveDeclineChangeParams.
            ApproveDeclineChangeParams approveDeclineParams = serializer.GetJsonData<ApproveDeclineChangeParams>(argumentsJson);
            
            DoApproveDecline(approveDeclineParams);
        }

        private static void DoApproveDecline(ApproveDeclineChangeParams approveDeclineParams)
        {
            // An empty id list makes the whole request a no-op.
            if (approveDeclineParams.ChangeIDs.Length == 0) return;

            switch (approveDeclineParams.Action)
            {
                // Each selected change gets its own service call with Agreed=true and the same
                // Reason as its comment.
                case ApproveDeclineChangeAction.ApproveSelectedChanges:
                    foreach (Guid changeId in approveDeclineParams.ChangeIDs)
                    {
						Valnonex.Services.Client.GenericServiceFactory.Execute<Valnonex.Contracts.ServiceManagement.ServiceContracts.IChangeService>(svc =>
						{
							svc.DecideChangeApproval(new Valnonex.Contracts.ServiceManagement.DataContracts.ChangeApprovalDecision { ChangeObjectId = changeId, Agreed = true, Comments = approveDeclineParams.Reason });
						});
                    }
                    break;
                // The single-change actions use only the first id, and any further ids are
                // ignored.
                case ApproveDeclineChangeAction.ApproveChange:
					Valnonex.Services.Client.GenericServiceFactory.Execute<Valnonex.Contracts.ServiceManagement.ServiceContracts.IChangeService>(svc =>
					{
						svc.DecideChangeApproval(new Valnonex.Contracts.ServiceManagement.DataContracts.ChangeApprovalDecision { ChangeObjectId = approveDeclineParams.ChangeIDs[0], Agreed = true, Comments = approveDeclineParams.Reason });
					});
                    break;
                // Records a decline (Agreed=false) for the first id only, with the Reason as its
                // comment.
                case ApproveDeclineChangeAction.DeclineChange:
					Valnonex.Services.Client.GenericServiceFactory.Execute<Valnonex.Contracts.ServiceManagement.ServiceContracts.IChangeService>(svc =>
					{
						svc.DecideChangeApproval(new Valnonex.Contracts.ServiceManagement.DataContracts.ChangeApprovalDecision { ChangeObjectId = approveDeclineParams.ChangeIDs[0], Agreed = false, Comments = approveDeclineParams.Reason });
					});
                    break;
                // Each selected change gets its own decline with the shared Reason; any action
                // value not listed here does nothing.
                case ApproveDeclineChangeAction.DeclineSelectedChanges:
                    foreach (Guid changeId in approveDeclineParams.ChangeIDs)
                    {
						Valnonex.Services.Client.GenericServiceFactory.Execute<Valnonex.Contracts.ServiceManagement.ServiceContracts.IChangeService>(svc =>
						{
							svc.DecideChangeApproval(new Valnonex.Contracts.ServiceManagement.DataContracts.ChangeApprovalDecision { ChangeObjectId = changeId, Agreed = false, Comments = approveDeclineParams.Reason});
						});
                    }
                    break;
            }
        }
#endregion
    }

}
