/*
 * Resolves an object linkage passed in the request and redirects the browser. When ObjLinks and
 * ObjectTypeID are both present, the page loads the linked objects and builds a target URL: the
 * search page when the result names a search tab, otherwise the property dialog for the first
 * related object. Failures are shown as a startup alert.
 */
using System;
using System.Threading;
using System.Web;

using log4net;

using talnerex.SPS.Instrumentation;

using talnerex.SPS.BizLayer.LinkedObject;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	public class ObjectLinksHelper : BaseWebForm
	{
		private static readonly ILog Log = LoggerManager.GetLogger();

		private void Page_Load(object sender, System.EventArgs e)
		{
			try 
			{
				if (!String.IsNullOrEmpty(Request["ObjLinks"]) && !String.IsNullOrEmpty(Request["ObjectTypeID"]))
				{
					// An unparseable type ID becomes Guid.Empty, which shows an alert and stops.
					Guid objectTypeID = ConvertHelper.ParseGuid(Request["ObjectTypeID"], Guid.Empty);
					if (objectTypeID == Guid.Empty)
					{
						RegisterStartupAlert(GetPageString("ObjectTypeIDEmpty"));
						return;
					}
					LinkedObject linkedObject = new LinkageListLinkedObject(new LinkedObjectItem(objectTypeID, Request["ObjLinks"]));
				
					RelatedObjectHolderResult linkedObjectLoadResult = linkedObject.Load();
					// Response.Redirect(string) ends the response by raising ThreadAbortException,
					// which is why that exception is caught and only logged.
					Response.Redirect(PrepareQueryString(linkedObjectLoadResult));
				}
			}
			catch (ThreadAbortException ex)
			{
				// An expected result of the redirect, so it is logged at debug level and not shown
				// to the user.
				Log.Debug(ex);
			}
			catch (Exception ex) 
			{
				RegisterStartupAlert(ex);
			}
		}

		private string PrepareQueryString(RelatedObjectHolderResult res) 
		{
			// With a search tab and an ASQL expression, the expression is URL-encoded into the
			// query. With a search tab but no expression, the related result's session ID is
			// passed instead. Without a search tab, the property dialog opens at row 1, and IsNext
			// is the lowercase "true" or "false" depending on whether more than one related object
			// exists.
			if (res.SearchTab != System.Guid.Empty)
			{
				if (!string.IsNullOrEmpty(res.ASQLExpression))
				{
					return String.Format("/SPS/Forms/Search.aspx?SearchTab={0}&AutoLoad=true&AdditionalExpression={1}", res.SearchTab, HtmlEncoder.UrlEncode(res.ASQLExpression));
				}
				else
					return String.Format("/SPS/Forms/Search.aspx?SearchTab={0}&AutoLoad=true&ASQLSessionID={1}", res.SearchTab, res.RelatedResult.SessionId);
			}
			else
				return String.Format("/SPS/Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx?Action=Modify&ObjectID={0}&ReturnValueExt=true&RowPosition=1&IsNext={1}"
					+ "&ASQLSessionID={2}&ObjectTypeID={3}&State={4}", res.RelatedResult.ObjectId, (res.RelatedResult.Count>1).ToString().ToLower(),
					res.RelatedResult.SessionId, res.RelatedResult.TypeId, res.RelatedResult.State);

		}


		#region Web Form Designer generated code

		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e); 
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
