/*
 * Serves the client-side actions for a change. RegisterScripts registers this class for Ajax calls
 * and includes ChangeActions.js. The two static Ajax methods receive the change ID as a string, do
 * nothing if it is not a GUID, and send a withdrawal or comment to IChangeService. Both mark the
 * resulting journal entry as visible in the portal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Ajax;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;


namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class ChangeActions : BaseUserControl
    {
        /// <summary>
        /// This control renders no main table of its own.
        /// </summary>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return null; }
        }


        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            Ajax.Utility.RegisterTypeForAjax(typeof(ChangeActions));

            string actionsScriptUrl = this.ResolveUrl(@"~/Portal/Pages/Support/UserControls/ChangeActions.js");
            PageHelper.RegisterClientScriptInclude(this.Page, actionsScriptUrl);
        }


        /// <summary>
        /// Needs read/write session access; an unparseable or empty ID makes the call return
        /// silently.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void WithdrawChange(string changeId, string comments)
        {
            Guid id = ConvertHelper.ParseGuid(changeId, Guid.Empty);
            if (id != Guid.Empty)
            {
                GenericServiceFactory.Execute<IChangeService>(svc => svc.Withdraw(new WithdrawInfo
                {
                    ObjectId = id,
                    Reason = comments,
                    JournalEntryVisibleInPortal = true
                }));
            }
        }


        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void AddCommentChange(string changeId, string comments, string attachmentFolder)
        {
            Guid id = ConvertHelper.ParseGuid(changeId, Guid.Empty);
            if (id == Guid.Empty) { return; }

            IEnumerable<Guid> fileIds = null;
            // Files in the upload folder are copied onto the change and the folder is cleared
            // before the comment call, so they are attached even if AddComment then fails. Without
            // a folder, FileIds stays null.
            if (!string.IsNullOrWhiteSpace(attachmentFolder))
            {
                fileIds = AttachmentHelper.CopyAttachments(attachmentFolder, SVMConst.ChangeRequestTypeId,
                                            ConvertHelper.ParseGuid(changeId, Guid.Empty));
                AttachmentHelper.ClearAttachments(attachmentFolder);
            }

            GenericServiceFactory.Execute<IChangeService>(svc => svc.AddComment(new CommentInfo
            {
                ObjectId = id,
                Comment = comments,
                JournalEntryVisibleInPortal = true,
                FileIds = fileIds == null ? null : fileIds.ToArray()
            }));
        }

    }
}
