/*
 * Serves as the base for views that turn a type-ahead search into an AjaxPopupObjectsMenu.
 * Subclasses implement Build and call GetSearchQueryList, which joins a node filter, a where
 * clause and a prefix match on the search attribute. It validates that expression and loads the
 * matching fragments. InfoTable holds the result table that a subclass stores for its per-row
 * hooks.
 */
using System; 
using System.Data; 
using System.Diagnostics;
using System.Globalization;
using System.Web; 
using System.Web.UI; 
using System.Web.UI.HtmlControls; 
using System.Web.UI.WebControls; 
using log4net;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.WebUI.Components.Controls.FilterControls
{
	internal abstract class TextBoxLinkView
	{
		private static readonly ILogger Log = LoggerManager.GetLog();


		private DataTable _infoTable;
		protected LinkInfo LinkInfo;

		protected TextBoxLinkView(LinkInfo textBoxLinkInfo)
		{
			this.LinkInfo = textBoxLinkInfo; 
		}

		public abstract BoundControls.AjaxPopupObjectsMenu Build();
		
		public DataTable InfoTable
		{
			get
			{
				return _infoTable;
			}
			set
			{
				_infoTable = value;
			}
		}
		
		protected virtual DataSet GetSearchQueryList(string className, string whereClause, string nodeFilterExpression, string searchAttribute, string searchValue,
			int count, int start, string additionalColumns, string[] sort)
		{
			//
			// Retrieve fragments for current data source
			//
			string whereExp;
			// A null or empty search value returns null without querying, so callers treat null as
			// no results.
			if (!String.IsNullOrEmpty(searchValue))
			{
				
				whereExp = nodeFilterExpression;   
            if (!String.IsNullOrEmpty(nodeFilterExpression) &&
                !string.IsNullOrEmpty(whereClause))
				{
               // With filter F and clause W this builds "(F) AND W", then "((F) AND W) AND attr
               // like 'abc%'"; with only W it gives "(W) AND attr like 'abc%'".
               whereExp = String.Format("({0}) AND ", whereExp);
				}
				whereExp += whereClause;

				if (!String.IsNullOrEmpty(whereExp))
				{
               whereExp = string.Format("({0}) AND ", whereExp);;
				}
            
            // Single quotes in the search value are doubled so the value stays inside the literal;
            // O'B becomes like 'O''B%'.
            whereExp += string.Format(CultureInfo.CurrentCulture, "{0} like '{1}%'", searchAttribute, searchValue.Replace("'", "''"));

				try
				{
               WhereExpressionParser.Validate(SPSDataEngineSchemaReader.ClassGetIDFromName(className), whereExp);
				}
				catch (Exception err)
				{
               // A validation failure is logged at debug level and returns null, the same result
               // as an empty search.
               Log.Debug("ASQL error in where condition.", err);
					return null;
				}
            
				try 
				{
               FragmentRequestBase request = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName(className),
                  ColumnSelectOption.DisplayAllColumns, additionalColumns, count, start, sort);
               request.Where = whereExp;
               request.Load();
               return request.DataSet;
				}
				catch (Exception err)
				{
					// A load failure is written to the trace and also returns null, so callers
					// cannot tell it apart from no search.
					System.Diagnostics.Trace.WriteLine(err.ToString());
					return null;
				}
			}
		   return null;
		}
	}
}
