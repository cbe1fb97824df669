/*
 * Builds one framed custom form for each booking that the approval task's custom form page applies
 * to. The static GetAdditionalCustomFormInfo reads the form page's object type and content control
 * from the approval task. It then picks the bookings among the given IDs whose simple or full
 * service form uses that type. Pre-render turns each match into a bold caption row and an iframe
 * row pointing at an edit property dialog. It also publishes the frame count and hooks the Next
 * button to a client handler. Server-side collection and validation do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.Decide
{
    public class CustomFormData : WizardDataPageControl<DecideInfo>
    {
        #region Protected fields
        protected HtmlTable FormContainer;
        #endregion

        #region Public static methods

        /// <summary>
        /// Returns an empty ApprovalCustomForm, with BookingObjects left null, when no booking IDs
        /// are given or the task's form page has no Guid object type.
        /// </summary>
        public static ApprovalCustomForm GetAdditionalCustomFormInfo( 
            Guid approvalTaskId,
            IList<Guid> bookingIds)
        {
            ApprovalCustomForm result = new ApprovalCustomForm();

            if (bookingIds == null || bookingIds.Count == 0)
                return result;

            DataTable dTable = FragmentRequestBase.SimpleLoad(
                   SPSDataEngineSchemaReader.ClassGetIDFromName("SVCApprovalTaskClassBase"),
                   "CustomFormPage.ObjectType as ObjectType, CustomFormPage.ContentUserControl as ContentUserControl", 
                   string.Format("[Expression-ObjectID] = '{0}'", approvalTaskId));

            // The is-Guid test also rejects DBNull, so a task without a custom form page stops
            // here.
            if (dTable.Rows.Count > 0 && dTable.Rows[0]["ObjectType"] is Guid)
            {
                result.DialogControl = dTable.Rows[0]["ContentUserControl"].ToString();
                result.TypeId = (Guid)dTable.Rows[0]["ObjectType"];
                // Reuses dTable for the booking query, which keeps bookings whose simple or full
                // service form has the form page's type and whose object ID is in bookingIds.
                dTable = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"),
                    "COALESCE(SimpleServiceForm.ID, ServiceForm.UsedInType) as ObjID, BookingID + ' - ' + Service.Name as BookingName",
                    string.Format(
                        "(SimpleServiceForm.TypeID='{0}' OR ServiceForm.TypeID = '{0}') AND {1}", 
                        result.TypeId,
                        AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingIds)));

                // ObjID is the simple service form's ID, or the full form's UsedInType when there
                // is no simple form. Each tuple pairs it with a caption made of the booking ID, '
                // - ' and the service name.
                result.BookingObjects = dTable.Rows.Cast<DataRow>().Select(row =>
                                                            new Tuple<Guid, string> (
                                                                (Guid)row["ObjID"],
                                                                row["BookingName"].ToString()
                                                                )).ToArray();
            }

            return result;
        }
        #endregion

        #region Protected methods

        protected override void OnPreRender(EventArgs e)
        {
            // Recomputed on every pre-render from the selected approval task and the bookings held
            // in the wizard data.
            ApprovalCustomForm approvalCustomForm = GetAdditionalCustomFormInfo(
                UserData.SelectObjects[0].ObjectId,
                UserData.CustomData.BookingToApprove);

            // When no booking matched, no frames are added and the Next button keeps its default
            // behaviour.
            if (approvalCustomForm.BookingObjects != null && approvalCustomForm.BookingObjects.Length > 0)
            {
                List<string> queryString = new List<string>();
                // All frames share one query string: the dialog control as the current tab,
                // PublishContext set to false, and the current UI language and culture.
                queryString.Add("CurrentTab=" + HttpUtility.UrlEncode(approvalCustomForm.DialogControl));
                queryString.Add("PublishContext=false");
                queryString.Add(string.Format("explicitLanguage={0}",Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName));
                queryString.Add(string.Format("explicitCulture={0}",Thread.CurrentThread.CurrentCulture.Name));

                int i = 0;
                foreach (var bookingData in approvalCustomForm.BookingObjects)
                {
                    // Each dialog opens in Edit mode on the booking's form object, under the form
                    // page's type.
                    PropertyDialogInfo propertyDialogInfo = new PropertyDialogInfo(approvalCustomForm.TypeId, bookingData.Item1, FormAction.Edit);
                    propertyDialogInfo.AdditionalQueryString =  string.Join("&",queryString.ToArray());
                    ContentPathHelper helper = new ContentPathHelper(propertyDialogInfo);

                    // Header field
                    HtmlTableRow row = new HtmlTableRow();
                    HtmlTableCell cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    FormContainer.Rows.Add(row);
                    cell.InnerHtml = string.Format("<b>{0}</b>", HttpUtility.HtmlEncode(bookingData.Item2));

                    // Frame
                    row = new HtmlTableRow();
                    // A single form fills the full height; with several forms, each frame row is
                    // 400 high, so three bookings give three 400-high rows.
                    row.Height = approvalCustomForm.BookingObjects.Length == 1 ? "100%" : "400";
                    FormContainer.Rows.Add(row);
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    // Frames get the ids CustomFormFrame0, CustomFormFrame1 and so on, following
                    // i.
                    cell.InnerHtml = string.Format("<iframe frameborder=\"0\" style=\"width:100%;height:100%\" id=\"CustomFormFrame{0}\" src=\"{1}\"></iframe>", i, helper.ContentQuery);
                    i++;
                }


                // After the loop i equals the number of frames, so two bookings give
                // _customFormCount = 2 for the frames with ids 0 and 1.
                Page.ClientScript.RegisterClientScriptBlock(
                        this.GetType(),
                        "_customFormCount",
                        string.Format("var _customFormCount = {0};", i),
                        true);


                Button btnNext = this.Wizard.FindControl("btnNext") as Button;
                if (btnNext != null)
                {
                    // The client handler's return value decides whether the Next click submits the
                    // page.
                    btnNext.Attributes["onclick"] = "return OnNextButtonSubmit(this);";
                }    
            }            

            base.OnPreRender(e);
        }


        /// <summary>
        /// Collects nothing on the server, so this page adds no data of its own to the wizard data.
        /// </summary>
        public override void CollectPageData()
        {

        }


        /// <summary>
        /// Always passes, without calling the base validation.
        /// </summary>
        public override bool ValidatePageData()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Result of GetAdditionalCustomFormInfo: the form page type, its content control name and
        /// the matching bookings as (object ID, caption) pairs. BookingObjects stays null when
        /// nothing was looked up.
        /// </summary>
        public class ApprovalCustomForm
        {
            public Guid TypeId { get; set; }                        

            public string DialogControl { get; set; }

            public Tuple<Guid, string>[] BookingObjects { get; set; }
        }

    }
}
