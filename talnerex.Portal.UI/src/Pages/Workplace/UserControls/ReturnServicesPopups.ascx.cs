/*
 * Reads the postback event argument on each postback. When the argument is a rebook, return or
 * repair request carrying booking ids, it stores the parsed ids in the matching session slot and
 * redirects to the catalog checkout page. The redirect's query string carries the host page's tab
 * id and, when set, the cost-center flag. The cost-center flag lives in view state so it survives
 * postbacks. Script registration exposes the order Ajax type, includes the popup script and emits
 * the "Of" page string for client use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Valnonex.Web.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    /// <summary>
    /// Handles the popups for requesting a return, repair or rebook of service bookings
    /// </summary>
    public class ReturnServicesPopups : BaseUserControl
    {

        /// <summary>
        /// This control has no main table.
        /// </summary>
        /// <returns>always null</returns>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }

        public bool IsCostCenterDeciderView
        {
            get
            {
                object result = this.ViewState["IsCostCenterDeciderView"];
                // A missing view state entry reads as false, so the flag stays false until it is
                // explicitly set.
                return result != null ? (bool)result : false;
            }
            set { this.ViewState["IsCostCenterDeciderView"] = value; }
        }


        protected override void OnLoad( EventArgs e )
        {
            if (IsPostBack)
            {
                // The argument comes straight from the posted form, so any postback whose argument
                // matches a request prefix triggers the checkout redirect, and this happens before
                // base.OnLoad runs.
                RaisePostBackEvent(Request.Form["__EVENTARGUMENT"]);

            }

            base.OnLoad(e);
        }

        public void RaisePostBackEvent( string eventArgument )
        {
            // The argument must be longer than 40 characters. For example, "return:" plus one
            // 36-character GUID is 43 characters and passes, while shorter arguments are ignored.
            if ( !string.IsNullOrEmpty( eventArgument ) && eventArgument.Length > 40 )
            {

                // All three prefixes are exactly 7 characters, colon included, which is why the id
                // list is cut at Substring(7).
                bool isRebook = eventArgument.StartsWith( "rebook:" );
                bool isReturn = eventArgument.StartsWith( "return:" );
                bool isRepair = eventArgument.StartsWith( "repair:" );
                if ( isRebook || isReturn || isRepair )
                {

                    // get the bookings
                    var bookings = PageHelper.ParseStringArrayToGuids( eventArgument.Substring( 7 ).Split( new char[] { ',' } ) );

                    // If no ids are parsed, nothing is stored and no redirect happens.
                    if ( bookings.Count > 0 )
                    {

                        // The prefixes exclude each other, so the final else branch handles
                        // rebook.
                        if ( isReturn )
                        {
                            SessionHelper.BookingsForUninstallation = bookings.ToArray();
                        }
                        else if ( isRepair )
                        {
                            SessionHelper.BookingsForRepair = bookings.ToArray();
                        }
                        else
                        {
                            SessionHelper.BookingsForRebook = bookings.ToArray();
                        }

                        // redirect to checkout
                        List<string> args = new List<string>();

                        // TabulatorId is added only when the host is a BasePage. Without it and
                        // without the cost-center flag, the query string is empty and the URL ends
                        // with "?".
                        if ( Page is BasePage )
                        {
                            args.Add( String.Format( "TabulatorId={0}", ( Page as BasePage ).TabulatorId ) );
                        }

                        if (this.IsCostCenterDeciderView)
                        { 
                            args.Add("IsCostCenterView=true");
                        }

                        string queryString = string.Join( "&", args.ToArray() );
                        string url = string.Format( "{0}?{1}", ResolveUrl( "~/Portal/Pages/Catalog/Checkout.aspx" ), queryString );
                        // The single-argument Redirect ends the current response.
                        Response.Redirect( url );
                    }
                }
            }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            Ajax.Utility.RegisterTypeForAjax( typeof( AjaxOrder ), Page );
            PageHelper.RegisterClientScriptInclude( Page, ResolveUrl( "~/Portal/Pages/Workplace/UserControls/ReturnServicesPopups.js" ) );
            // The text is escaped on the server and unescaped in the browser, so quotes in it do
            // not end the single-quoted literal. It is exposed as the global ofResourceString.
            string sJSText = string.Format( "var ofResourceString = unescape('{0}');", Microsoft.JScript.GlobalObject.escape( GetPageString( "Of" ) ) );
            PageHelper.RegisterStartupJS( Page, "ReturnServicesStartupJS", sJSText );
        }
    }
}
