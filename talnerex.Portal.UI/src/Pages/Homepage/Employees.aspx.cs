/*
 * Person search page whose list and panel share global column storage, switched on during init. At
 * pre-render the panel's complex where clause is copied into the list, so the filter reflects the
 * panel after postback handling.
 */
using talnerex.Portal.UI.Pages.Homepage.UserControls;

using System;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Homepage
{
	/// <summary>
	/// Summary description for Employees.
	/// </summary>
	public class Employees : BasePage
    {
        protected SearchResultList personsList;        
		protected PersonsSearchPanel personsSearchPanel;

		//////////////////////////////////////////////////////////////////////
		#region OnInit(EventArgs e)
		protected override void OnInit(EventArgs e)
		{
			// The chained assignment sets both flags to true before base.OnInit runs.
			personsList.UseGlobalColumnStorage = personsSearchPanel.UseGlobalColumnStorage = true;
			base.OnInit (e);
		}
		#endregion	

		#region Page_PreRender(object sender, System.EventArgs e)
		protected override void  OnPreRender(EventArgs e)
		{
			personsList.WhereComplexExpression = personsSearchPanel.WhereComplexClause;
			base.OnPreRender (e);
		}
		#endregion
	}
}
