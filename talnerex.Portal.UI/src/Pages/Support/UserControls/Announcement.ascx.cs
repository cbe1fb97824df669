/*
 * Shows the details of one announcement record, picked by the AnnouncementID request value. The
 * overrides give the announcement class id, no extra columns and a where expression that matches
 * that object id, and BindData keeps the first row that comes back. Subject, CreatedOn and
 * ValidString read from that cached row and return empty text when no row was bound. BindData also
 * puts the message HTML, after it passes through the sanitizer, into the frame control.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Utility;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.ServiceManager.Client;

using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public partial class Announcement : DataBoundUserControl
    {
        #region Private members

        /// <summary>
        /// Cached after the first read of the request value. Guid.Empty means "not parsed yet", so
        /// a request whose value parses to empty is parsed again on every access.
        /// </summary>
        private Guid _announcementID = Guid.Empty;
        /// <summary>
        /// First row of the bound data. It stays null when the query returned nothing, and then
        /// every display property returns empty text.
        /// </summary>
        private DataRow _dataSourceRow;

        #endregion

        protected PortalButton BackBtn;
        protected System.Web.UI.WebControls.Image announcementImage;
        protected HtmlTableCell buttonsContainer;
        protected HtmlTable mainTable;
        protected talnerex.Portal.UI.UserControls.FrameDescription frameMessage;

        #region Properties

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        protected override Guid ObjectClassId
        {
            get
            {
                // Resolved from the schema by class name on each read; the result is not cached
                // here.
                return SPSDataEngineSchemaReader.ClassGetIDFromName("SVMAnnouncementClassBase");
            }
        }

        public override Control ButtonsContainer
        {
            get
            {
                return buttonsContainer;
            }
        }

        public override PortalButton BackButton
        {
            get
            {
                return BackBtn;
            }
        }

        public string Subject
        {
            get
            {
                string result = string.Empty;

                if (_dataSourceRow != null)
                {
                    // Subject is HTML-encoded as plain text, while the message body goes through
                    // the sanitizer instead so that its markup is kept.
                    result = HtmlEncoder.HtmlEncode(_dataSourceRow.GetRowValue("Subject"));
                }

                return result;
            }
        }

        protected string EncodedMessage
        {
            get
            {
                // Fetches the raw HTML with encoding switched off (false) so the tags survive,
                // then passes it through HtmlSanitizer.
                return HtmlSanitizer.SanitizeHtml(GetDataString("MessageHTML", false));
            }
        }

        protected string CreatedOn
        {
            get
            {
                string result = string.Empty;
                if (_dataSourceRow != null)
                {
                    // The stored date is treated as UTC and moved to local time. It is then shown
                    // as the culture's short date and short time, joined by one space.
                    DateTime time = _dataSourceRow.GetRowValue<DateTime>("CreatedDate").UTCtoLocalTime();
                    result = time.ToShortDateString() + " " + time.ToShortTimeString();
                    result = HtmlEncoder.HtmlEncode(result);
                }

                return result;
            }
        }

        protected string ValidString
        {
            get
            {
                StringBuilder result = new StringBuilder();

                if (_dataSourceRow != null)
                {
                    AnnouncementVisibility visible;

                    // The visibility mode picks the text. WithoutLimitations gives the localized
                    // string, Range builds from/until text, and any other mode returns an empty
                    // string.
                    visible = _dataSourceRow.GetRowValue<AnnouncementVisibility>("Visible");

                    if (visible == AnnouncementVisibility.WithoutLimitations)
                    {
                        result.AppendFormat("{0}", GetPageString("WithoutLimitations"));
                    }
                    else if (visible == AnnouncementVisibility.Range)
                    {
                        DateTime visibleUntil = _dataSourceRow.GetRowLocalDate("VisibleUntil");
                        DateTime visibleFrom = _dataSourceRow.GetRowLocalDate("VisibleFrom");

                        // DateTime.MinValue marks an unset bound, so either end of the range may
                        // be open.
                        bool isVisibleUntilAssigned = (visibleUntil != DateTime.MinValue);
                        bool isVisibleFromAssigned = (visibleFrom != DateTime.MinValue);

                        // Both bounds set gives "From <from> Until <until>". If only one is set,
                        // just that half is printed. If neither is set, the result stays empty.
                        if (isVisibleFromAssigned && isVisibleUntilAssigned)
                        {
                            string fromString = GetPageString("From");
                            string untilString = GetPageString("Until");

                            result.AppendFormat("{0} {1} {2} {3}", fromString, visibleFrom.ToString(), untilString, visibleUntil.ToString());
                        }
                        else if (isVisibleFromAssigned)
                        {
                            string fromString = GetPageString("From");

                            result.AppendFormat("{0} {1}", fromString, visibleFrom.ToString());
                        }
                        else if (isVisibleUntilAssigned)
                        {
                            string untilString = GetPageString("Until");

                            result.AppendFormat("{0} {1}", untilString, visibleUntil.ToString());
                        }
                    }
                }

                return result.ToString();
            }
        }

        public Guid AnnouncementID
        {
            get
            {
                if (_announcementID == Guid.Empty)
                {
                    // A value that does not parse falls back to Guid.Empty, the default passed to
                    // ParseGuid.
                    _announcementID = Request["AnnouncementID"].ParseGuid(Guid.Empty);
                }

                return _announcementID;
            }
        }

        #endregion Properties

        protected override string GetAdditionalColumns()
        {
            return string.Empty;
        }

        #region Protected Methods

        protected override string GetWhereExpression()
        {
            // Matches the single announcement by object id. A Guid formats as hex digits and
            // hyphens, so the quoted literal needs no escaping.
            return string.Format("[Expression-ObjectID] = '{0}'", AnnouncementID);
        }

        protected override void BindData(DataTable data)
        {
            // Only the first row is used. Null or empty data leaves _dataSourceRow unchanged.
            if (data != null && data.Rows.Count > 0)
            {
                _dataSourceRow = data.Rows[0];
            }

            // Runs even when no row was bound; the frame then gets whatever GetDataString yields
            // for a null row, after sanitizing.
            frameMessage.Html = UIHelper.FixUrlTarget(EncodedMessage);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Shortcut to the base GetDataString on the cached row, with HTML encoding on.
        /// </summary>
        protected string GetDataString(string propertyName)
        {
            return GetDataString(propertyName, _dataSourceRow, true);
        }

        protected string GetDataString(string propertyName, bool encodeHtml)
        {
            return GetDataString(propertyName, _dataSourceRow, encodeHtml);
        }

        #endregion Protected Methods
    }
}
