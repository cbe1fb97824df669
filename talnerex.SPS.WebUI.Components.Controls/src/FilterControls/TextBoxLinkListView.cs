using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using talnerex.SPS.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.Instrumentation;
using System.Globalization;
using static talnerex.SPS.Config.Provider;


namespace talnerex.SPS.WebUI.Components.Controls.FilterControls
{
	/// <summary>
	/// Summary description for TextBoxLinkListView.
	/// </summary>
	internal class TextBoxLinkListView : TextBoxLinkView
	{
		public int PageSize = 10;
		protected virtual string GetOnClickHandler(object aditionalParams)
		{
			return "'ChooseElement(\"" + this.LinkInfo.CtlID + "\"," + aditionalParams.ToString() +  ")'> ";
		}

		public TextBoxLinkListView(LinkInfo textBoxLinkInfo) : base(textBoxLinkInfo)
		{
         PageSize = Settings.GetInt("talnerex.SPS.Console-typeAheadPageSize", 10);

		}
		protected virtual void OnRowDataBind(int rowIndex)
		{
		}
		protected virtual string AddCustomAttributes(int rowIndex)
		{
			return String.Empty;
		}
		protected virtual string SetRowSelected(int rowIndex)
		{
			if(this.LinkInfo.ItemSelected == rowIndex)
				return " bgcolor='" + this.LinkInfo.SelectionColor + "' style='font-weight: bold;'";
			else
				return String.Empty;
		}
		public override Controls.BoundControls.AjaxPopupObjectsMenu Build()
		{
			DataSet SearchResult = GetSearchQueryList(this.LinkInfo.ClassName,
				this.LinkInfo.WhereClause,
				this.LinkInfo.NodeFilterExpression,
				this.LinkInfo.SearchAttribute,
				this.LinkInfo.SearchValue,
				PageSize,
				0,
            string.Format(CultureInfo.CurrentCulture, "{0} AS DisplayExpression", this.LinkInfo.SearchAttribute),
				new string[]{"DisplayExpression", "ASC"});
			if (SearchResult != null && SearchResult.Tables[0].Rows.Count > 0)
			{
				InfoTable = SearchResult.Tables[0];
				
				StringBuilder resultTable = new StringBuilder();
				StringCollection refreshValuesCollection = new StringCollection();
				ArrayList fragmentHolders = new ArrayList();
				
				//
				// Check if there is a result row for the current item selected
				// 
				int itemCount = SearchResult.Tables[0].Rows.Count;
				if (this.LinkInfo.ItemSelected < 0) this.LinkInfo.ItemSelected = 0;
				if (this.LinkInfo.ItemSelected > SearchResult.Tables[0].Rows.Count -1 ) this.LinkInfo.ItemSelected = SearchResult.Tables[0].Rows.Count -1 ;

				//
				// Start building HTML representation of the table structure
				// 
				resultTable.AppendFormat("<table border=0 cellpadding=0 cellspacing=0 width='100%' height='100%' style='table-layout: fixed;' LinkInfoID='{0}'>", this.LinkInfo.CtlID);
				resultTable.Append("<tbody valign='top'>");
				
				//
				// Loop for all records, and append to the table
				//
				for (int row = 0; row < SearchResult.Tables[0].Rows.Count; row++)
				{
					//
					// Get Display Expression
					//
					string displayString = SearchResult.Tables[0].Rows[row]["DisplayExpression"].ToString();
					Guid fragmentID = (Guid)SearchResult.Tables[0].Rows[row]["ID"];
					//
					// Put values in the collection for client side Refresh
					//
					refreshValuesCollection.Add(displayString);

					//
					// Create a fragmentHolder object to store parameters of decorate node search result
					//
					Controls.BoundControls.AjaxSpsFragmentHolder fragmentHolder = new Controls.BoundControls.AjaxSpsFragmentHolder();
					fragmentHolder.ReferencedFragmentID = fragmentID;
					fragmentHolder.ReferencedClassName = this.LinkInfo.ClassName;
					fragmentHolder.ReferencedClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(this.LinkInfo.ClassName);
					fragmentHolder.ReferencedObjectID = (Guid)SearchResult.Tables[0].Rows[row]["Expression-ObjectID"];
					fragmentHolder.ReferencedObjectTypeID = (Guid)SearchResult.Tables[0].Rows[row]["Expression-TypeID"];
					fragmentHolder.DisplayText = displayString;					

					fragmentHolders.Add(fragmentHolder);

					//
					// Appending table row for each result row
					//
					resultTable.AppendFormat("<tr style='cursor:hand' {0} >", AddCustomAttributes(row));
					resultTable.Append("<td nowrap "+ SetRowSelected(row) + ">");
               resultTable.Append("<div class='textBoxLinkDDItem ellipsis'>");
               resultTable.Append(HttpUtility.HtmlEncode(SearchResult.Tables[0].Rows[row]["DisplayExpression"].ToString()));
               resultTable.Append("</div>");
					resultTable.Append("</td>");
					resultTable.Append("</tr>");
					
					OnRowDataBind(row);
				}
				
				//
				// Add a faulty trick to add a new TR at the end of the table, leaving the TBODY full
				// so it causes ScrollHeight difference as bigger than ClientHeight (even with small number of results)
				//
				resultTable.Append("<tr height='100%'><td></td></tr>");

				//
				// Close table structure
				//
				resultTable.Append("</tbody>");
				resultTable.Append("</table>");

				//
				// Create AjaxPopupObjects menu to return result
				//
				
				return new Controls.BoundControls.AjaxPopupObjectsMenu(resultTable.ToString(), this.LinkInfo.ItemSelected, itemCount, refreshValuesCollection, fragmentHolders, this.LinkInfo.CtlID);
			}
			else
			{
				//
				// If no result was made, return empty menu result
				//
				return new Controls.BoundControls.AjaxPopupObjectsMenu(String.Empty, this.LinkInfo.ItemSelected, 0, new StringCollection(), new ArrayList(), this.LinkInfo.CtlID);
			}
		}
	}
}
