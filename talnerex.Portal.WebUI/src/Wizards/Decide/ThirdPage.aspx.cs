/*
 * Shows summary links to the bookings chosen for approval and decline. On completion, it approves
 * the chosen bookings through the approval workflow service. OnLoad reads the id lists filled by
 * the first page's CollectPageData, and OnComplete also uses the reason and attachment folder kept
 * from the second page.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards;

namespace talnerex.Portal.WebUI.Wizards.Decide
{
    public class ThirdPage : BaseDecidePage
    {
        protected ObjectLink ApproveLink;
        protected ObjectLink DeclineLink;

        protected override void OnLoad(EventArgs e)
        {
            // Each list is cleared before it is refilled, so repeated loads do not add the same
            // bookings twice. Every id is linked as a service booking object.
            DeclineLink.SelectedObjects.Clear();
            DeclineLink.Text = GetPageString("ServiceBookings");
            foreach (var id in UserData.CustomData.BookingToDecline)
            {
                DeclineLink.SelectedObjects.Add(id, SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceBookingType"));
            }

            ApproveLink.SelectedObjects.Clear();
            ApproveLink.Text = GetPageString("ServiceBookings");
            foreach (var id in UserData.CustomData.BookingToApprove)
            {
                ApproveLink.SelectedObjects.Add(id, SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceBookingType"));
            }

            base.OnLoad(e);
        }

        protected override void OnComplete()
        {
            // Approved object ids are translated to booking fragment ids with one query using an
            // IN condition. The workflow receives those fragment ids, the first selected object's
            // id, the current user's fragment id, the reason and the attachment folder.
            var dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, string.Format("ID as BookingFragmentID"), AsqlHelper.BuildInCondition("[Expression-ObjectID]", UserData.CustomData.BookingToApprove));
            var currentUser = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            var attachmentFolder = UserData.CustomData.AttachmentFolder;
            GetService<IApprovalWorkflow>().ApproveTaskBookings(UserData.SelectObjects[0].ObjectId, currentUser, UserData.CustomData.Reason, (System.Linq.Enumerable.Cast<System.Data.DataRow>(dt.Rows)).Select(row => row.Field<Guid>("BookingFragmentID")).ToArray(), attachmentFolder);
            // Temporary attachments are cleared after the approval call returns.
            ClearAttachments(attachmentFolder);     
        }   
    }
}
