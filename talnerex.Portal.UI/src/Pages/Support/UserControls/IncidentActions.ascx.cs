/*
 * Gives an incident page its reopen, withdraw, comment and rate actions. During pre-render it
 * registers the Ajax type and the client script file, then emits localized dialog texts once per
 * page as global script variables. The static Ajax methods each parse the incident id text and do
 * nothing when the parse yields Guid.Empty. They then forward the request, with any attachments
 * copied from a temporary folder, to the incident service.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Ajax;
using Valnonex.Services.Client;
using Microsoft.JScript;
using talnerex.ServiceManager.Client;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using System.Web.UI.HtmlControls;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
	public class IncidentActions : BaseUserControl
	{
		/// <summary>
		/// Returns null, so no HtmlTable is handed to the base class through this property.
		/// </summary>
		public override HtmlTable MainTableControl
		{
			get { return null; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Registering the type exposes the static Ajax methods below to the client script,
			// which calls them by name.
			Ajax.Utility.RegisterTypeForAjax(typeof (IncidentActions));
			string includeSource = ResolveUrl("~/Portal/Pages/Support/UserControls/IncidentActions.js");
			PageHelper.RegisterClientScriptInclude(Page, includeSource);

			const string startupScriptKey = "IncidentActions";
			// The key is scoped to the page type, so several instances of the control emit the
			// variables only once. In that case controlUniqueID holds the UniqueID of the instance
			// that rendered first.
			if (!Page.ClientScript.IsStartupScriptRegistered(Page.GetType(), startupScriptKey))
			{
				// Each localized text is escaped on the server and unescaped in the browser, so
				// quotes or line breaks in a translation cannot break the single-quoted literals.
				var jsStartupScript = String.Format(@"var controlUniqueID = '{0}';
					var textReasonForReopenning = unescape('{1}');
					var textReopenReasonIsMandatoryTitle = unescape('{2}');
					var textReopenReasonIsMandatoryText = unescape('{3}');
					var textReopenReasonSubmitButton = unescape('{4}');
					var textReasonForWithdraw = unescape('{5}');
					var textWithdrawReasonIsMandatoryTitle = unescape('{6}');
					var textWithdrawReasonIsMandatoryText = unescape('{7}');
					var textWithdrawReasonSubmitButton = unescape('{8}');
					var incidentRateDialogHeader = unescape('{9}');
					var incidentRateDialogText = unescape('{10}');
					var textAddCommentDescription = unescape('{11}');
					var textAddCommentIsMandatoryTitle = unescape('{12}');
					var textAddCommentIsMandatoryText = unescape('{13}');
					var textAddCommentSubmitButton = unescape('{14}');
					var textAddCommentHeader = unescape('{15}');
					",
					UniqueID, GlobalObject.escape(GetPageString("ReasonForReopenning")),
					GlobalObject.escape(GetPageString("Error.ReopenReasonIsMandatory.Title")),
					GlobalObject.escape(GetPageString("Error.ReopenReasonIsMandatory.Text")),
					GlobalObject.escape(GetPageString("Button.Reopen")),
					GlobalObject.escape(GetPageString("ReasonForWithdraw")),
					GlobalObject.escape(GetPageString("Error.WithdrawReasonIsMandatory.Title")),
					GlobalObject.escape(GetPageString("Error.WithdrawReasonIsMandatory.Text")),
					GlobalObject.escape(GetPageString("Button.Withdraw")),
					GlobalObject.escape(GetPageString("RateDialog.Header")),
					GlobalObject.escape(GetPageString("RateDialog.Text")),
					GlobalObject.escape(GetPageString("AddCommentDescription")),
					GlobalObject.escape(GetPageString("Error.AddCommentIsMandatory.Title")),
					GlobalObject.escape(GetPageString("Error.AddCommentIsMandatory.Text")),
					GlobalObject.escape(GetPageString("Button.AddComment")),
					GlobalObject.escape(GetPageString("AddCommentHeader"))
					);
				// Passing true makes the framework wrap the text in script tags.
				Page.ClientScript.RegisterStartupScript(Page.GetType(), startupScriptKey, jsStartupScript, true);
			}

			// The base pre-render runs only after all script registration.
			base.OnPreRender(e);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static string GetIncidentTitle(string incidentId)
		{
			// Guid.Empty is passed as the fallback, and an Empty result gives an empty title
			// without calling the support helper.
			Guid guidId = ConvertHelper.ParseGuid(incidentId, Guid.Empty);
			return (guidId == Guid.Empty)
				?
				string.Empty
				:
				SupportHelper.GetIncidentTitleAsTicketNumberSubject(guidId);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void ReopenIncident(string incidentId, string comments, string attachmentFolder)
		{
			Guid id = ConvertHelper.ParseGuid(incidentId, Guid.Empty);
			if (id != Guid.Empty)
			{
				var reopenTicketCommonInfo = new ReopenTicketCommonInfo()
				{
					ObjectIds = new[] { id },
					Reason = comments
				};

				// Attachments are copied onto the incident before the Reopen call, and only when a
				// folder name is given.
				if (!string.IsNullOrEmpty(attachmentFolder))
				{
					AttachmentHelper.CopyAttachments(attachmentFolder, SVMConst.IncidentTypeId, id);
				}

				GenericServiceFactory
				.ExecuteRest<IIncidentService>(svc => svc.Reopen(reopenTicketCommonInfo));
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void WithdrawIncident(string incidentId, string comments)
		{
			Guid id = ConvertHelper.ParseGuid(incidentId, Guid.Empty);
			if (id == Guid.Empty) return;

			// The withdrawal reason is written as a journal entry marked visible in the portal.
			var withdrawInfo = new WithdrawInfo { ObjectId = id, Reason = comments, JournalEntryVisibleInPortal = true };
			GenericServiceFactory
				.ExecuteRest<IIncidentService>(svc => svc.Withdraw(withdrawInfo));
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void AddCommentIncident(string incidentId, string comments, string attachmentFolder)
		{
			Guid id = ConvertHelper.ParseGuid(incidentId, Guid.Empty);
			if (id == Guid.Empty) return;
			// With no folder, FileIds stays null rather than becoming an empty array.
			IEnumerable<Guid> fileIds = null;
			// Unlike the reopen path, a folder name made only of whitespace counts as no folder
			// here.
			if (!string.IsNullOrWhiteSpace(attachmentFolder))
			{
				fileIds = AttachmentHelper.CopyAttachments(attachmentFolder, SVMConst.IncidentTypeId,
					ConvertHelper.ParseGuid(incidentId, Guid.Empty));
				// The temporary folder is cleared only after its files are copied and their ids
				// collected.
				AttachmentHelper.ClearAttachments(attachmentFolder);
			}
			GenericServiceFactory.ExecuteRest<IIncidentService>(
				svc => svc.AddComment(new CommentInfo
				{
					ObjectId = id,
					Comment = comments,
					JournalEntryVisibleInPortal = true,
					FileIds = fileIds?.ToArray()
				}));
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static void RateIncident(string incidentId, string comments, string rating)
		{
			Guid guidId = ConvertHelper.ParseGuid(incidentId, Guid.Empty);
			// -1 marks an unparseable rating, so "abc" is rejected. A client sending "-1" is
			// rejected as well.
			int iRating = ConvertHelper.ParseInt(rating, -1);
			if (guidId == Guid.Empty || iRating == -1)
				return;

			// Rating goes through a different service accessor than the other actions, passing id,
			// rating and comments positionally.
			SVMServiceContainer.GetIncidentService().Rate(guidId, iRating, comments);
		}
	}
}
