/*
 * Fills a read-only booking summary table from the single-row DataTable that the host assigns to
 * BookingSummaryData. At prerender, LoadData copies the row's columns into the HTML controls and
 * hands target selection to SetTargetAndInstance. For a declined approval, InitDeclineComments
 * fetches the decline details; for any other status the row's own Comment is shown. ShowComments
 * makes the comment rows visible and passes both texts through HtmlSanitizer. When no named target
 * column is filled, GetTarget builds the target text from the target type's display expression.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class BookingSummary : BaseUserControl
    {
        /// <summary>
        /// Set through BookingSummaryData. It must hold exactly one row for any field to be filled.
        /// </summary>
        private DataTable _bookingSummaryDataTable = null;
        protected HtmlTable bookingSummaryTable;
        protected HtmlGenericControl recipient;
        protected HtmlGenericControl requestor;
        protected HtmlGenericControl costCenter;
        protected HtmlGenericControl submitted;
        protected HtmlGenericControl order;
        protected HtmlGenericControl orderType;
        protected HtmlTableCell targetLabel;
        protected HtmlGenericControl target;
        protected HtmlGenericControl instance;
        protected HtmlGenericControl approval;
        protected HtmlGenericControl provisioning;
        protected HtmlGenericControl acceptance;
        protected HtmlGenericControl accounting;
        protected HtmlTableRow declineCommentsSpacerRow;
        protected HtmlTableRow declineCommentsTitleRow;
        protected HtmlTableCell declineCommentsTitleCell;
        protected HtmlTableRow declineCommentsReasonRow;
        protected HtmlTableCell declineCommentsReasonCell;

        /// <summary>
        /// Gives the base control the summary table as its main table.
        /// </summary>
        public override HtmlTable MainTableControl
        {
            get
            {
                return bookingSummaryTable;
            }
        }

        public DataTable BookingSummaryData
        {
            get { return _bookingSummaryDataTable; }
            set { _bookingSummaryDataTable = value; }
        }

        /// <summary>
        /// Loading runs after the base prerender step, so BookingSummaryData can be set at any
        /// point before prerender, including in postback event handlers.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            LoadData();
        }
        private void LoadData()
        {
            // With no table, zero rows or more than one row, every control keeps its markup state
            // and the comment rows stay as declared.
            if (_bookingSummaryDataTable != null && _bookingSummaryDataTable.Rows.Count == 1)
            {
                DataRow row = _bookingSummaryDataTable.Rows[0];
                // A Guid.Empty order id marks a booking without an order. In that case the
                // requestor shows the NotAvailable page string and the date comes from CreatedDate
                // instead of Submitted.
                Guid orderId = DataHelper.GetRowValue<Guid>(row, "OrderObjectID");

                recipient.InnerText = row["Recipient"].ToString();
                requestor.InnerText = orderId != Guid.Empty ? DataHelper.GetRowValue(row, "Requestor") : GetPageString("NotAvailable");
                costCenter.InnerText = row["CostCenter"].ToString();
                submitted.InnerText = orderId != Guid.Empty ?
                    DataHelper.GetRowLocalDate(row, "Submitted").ToString() :
                    DataHelper.GetRowLocalDate(row, "CreatedDate").ToString();
                order.InnerText = row["Order"].ToString();
                orderType.InnerText = row["OrderType"].ToString();
                SetTargetAndInstance(row);
                approval.InnerText = row["ApprovalStatusString"].ToString();
                provisioning.InnerText = row["ProvisioningStatusString"].ToString();
                acceptance.InnerText = row["AcceptanceStatusString"].ToString();
                accounting.InnerText = row["AccountingStatusString"].ToString();

                // A declined approval shows the decline details in place of the row's Comment
                // column.
                BookingApprovalStatus approvalStatus = DataHelper.GetRowValue<BookingApprovalStatus>(row, "ApprovalStatus");
                if (approvalStatus == BookingApprovalStatus.ApprovalDeclined)
                {
                    Guid bookingObjectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"], Guid.Empty);
                    // Without a parsable booking object id, ShowComments is not called and the
                    // comment rows keep their markup visibility.
                    if (bookingObjectId != Guid.Empty)
                    {
                        InitDeclineComments(bookingObjectId);
                    }
                }
                else
                {
                    // The comment rows become visible here even when Comment is empty; the cells
                    // are then left blank.
                    ShowComments(string.Empty, ConvertHelper.ParseString(row["Comment"], string.Empty));
                }
            }
        }
        /// <summary>
        /// The first non-empty column in the order computer, account, service sets both the label
        /// and the value. Example: TargetComputer empty and TargetAccount "x" gives the
        /// TargetAccount label and the value "x". Only when all three are empty does GetTarget run
        /// its lookup.
        /// </summary>
        private void SetTargetAndInstance(DataRow bookingDataRow)
        {
            string targetComputer = bookingDataRow.Field<string>("TargetComputer");
            string targetAccount = bookingDataRow.Field<string>("TargetAccount");
            string targetService = bookingDataRow.Field<string>("TargetService");

            bool hasComputerTarget = !string.IsNullOrEmpty(targetComputer);
            bool hasAccountTarget = !string.IsNullOrEmpty(targetAccount);
            bool hasServiceTarget = !string.IsNullOrEmpty(targetService);

            targetLabel.InnerText = hasComputerTarget ? GetPageString("TargetComputer") :
                hasAccountTarget ? GetPageString("TargetAccount") :
                hasServiceTarget ? GetPageString("TargetService") : GetPageString("Target");

            target.InnerText = hasComputerTarget ? targetComputer :
                hasAccountTarget ? targetAccount :
                hasServiceTarget ? targetService : GetTarget(bookingDataRow);

            // A null or empty InstanceDisplay falls back to the NoData page string.
            string instanceValue = ConvertHelper.ParseString(bookingDataRow["InstanceDisplay"], string.Empty);
            instance.InnerText = !string.IsNullOrEmpty(instanceValue) ? instanceValue : GetPageString("NoData");
        }
        /// <summary>
        /// Comment rows appear only when the decline info carries a non-empty reason. The title
        /// fills the DeclineComments format with user, step and date, in that argument order.
        /// </summary>
        private void InitDeclineComments(Guid bookingObjectId)
        {
            DeclineInfo declineInfo = BookingsHelper.GetBookingDeclineInfo(bookingObjectId);
            if (!string.IsNullOrEmpty(declineInfo.Reason))
            {
                ShowComments(string.Format(GetPageString("DeclineComments"), declineInfo.User, declineInfo.Step, declineInfo.Date), declineInfo.Reason);
            }
        }
        /// <summary>
        /// All three comment rows are made visible whatever the content. Non-empty title and text
        /// are sanitized before being set as cell text.
        /// </summary>
        private void ShowComments(string title, string text)
        {
            declineCommentsSpacerRow.Visible = true;
            declineCommentsTitleRow.Visible = true;
            declineCommentsReasonRow.Visible = true;
            declineCommentsTitleCell.InnerText = string.IsNullOrEmpty(title) ?
                string.Empty :
                HtmlSanitizer.SanitizeHtml(title);
            declineCommentsReasonCell.InnerText = string.IsNullOrEmpty(text) ?
                string.Empty :
                HtmlSanitizer.SanitizeHtml(text);
        }
        /// <summary>
        /// Returns NoData unless the row has a non-empty TargetObjectId and the target type defines
        /// a DisplayExpression. Only then is the object's value under that expression read. If that
        /// value does not parse to a string, the empty default passed to ParseString is returned
        /// instead of NoData.
        /// </summary>
        private string GetTarget(DataRow bookingDataRow)
        {
            string value = GetPageString("NoData");

            if (bookingDataRow != null)
            {
                Guid targetTypeId = ConvertHelper.ParseGuid(bookingDataRow["TargetTypeId"], Guid.Empty);
                Guid targetObjectId = ConvertHelper.ParseGuid(bookingDataRow["TargetObjectId"], Guid.Empty);

                if (targetObjectId != Guid.Empty)
                {
                    string displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(targetTypeId, "DisplayExpression");
                    if (!string.IsNullOrEmpty(displayExpression))
                    {
                        value = ConvertHelper.ParseString(
                            ObjectReader.GetValue(targetTypeId, targetObjectId, displayExpression),
                            string.Empty);
                    }
                }
            }

            return value;
        }
    }
}
