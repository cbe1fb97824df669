/*
 * Hands the query string of ReportContainer.aspx to its report view control on the first request
 * only, so postbacks leave the control's values alone. A missing or invalid ObjectID becomes
 * Guid.Empty, and the header is shown unless HideHeader parses as true.
 */
using System;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
    /// <summary>
    /// /SPS/Reports/SSRS/ReportContainer.aspx?Name=..&amp;Path=..[&amp;ObjectID=..][&amp;HideHeader=true&amp;Parent=..]:
    /// shows the report at Path of the report server, titled Name, for the object ObjectID.
    /// </summary>
    public class ReportContainer : BaseWebForm
    {
        protected ReportViewContainer ReportViewContainer;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (IsPostBack) return;
            ReportViewContainer.ReportTitle = Request.QueryString["Name"];
            ReportViewContainer.ReportPath = Request.QueryString["Path"];
            ReportViewContainer.ObjectId = ConvertHelper.ParseGuid(Request.QueryString["ObjectID"], Guid.Empty);
            ReportViewContainer.IsHeaderVisible = !ConvertHelper.ParseBool(Request.QueryString["HideHeader"]);
            ReportViewContainer.ParentID = Request.QueryString["Parent"];
        }
    }
}
