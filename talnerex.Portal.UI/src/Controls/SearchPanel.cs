/*
 * A div that loads SearchPanel.js when SearchButtonID names a control found through FindControl.
 * It then calls SearchPanelPress with that button's client ID on every key press inside the div.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.Portal.UI.Controls
{
	/// <summary>
	/// Summary description for SearchPanel.
	/// </summary>
  public class SearchPanel : HtmlGenericControl
  {
    public SearchPanel(): base("div")
    {}

    public SearchPanel(string tag): base("div")
    {}
    
    /// <summary>
    /// ID of the search button
    /// </summary>
    public string SearchButtonID
    {
      get { return ViewState["SearchButtonID"] as string; }
      set { ViewState["SearchButtonID"] = value; }
    }

    protected override void OnPreRender(EventArgs e)
    {
      if (!string.IsNullOrEmpty(SearchButtonID))
      {
        // If the ID is empty or no control is found, no script or handler is added.
        Control srcBtn = FindControl(SearchButtonID);
        if (srcBtn != null)
        {
          ScriptHelper.RegisterScriptFile("~/Portal/Controls/SearchPanel.js");
          // The button's ClientID, not its server ID, is passed so the script can find it in the
          // page.
          Attributes.Add("onkeypress", string.Format("SearchPanelPress('{0}', event);", srcBtn.ClientID));
        }
      }
      base.OnPreRender(e);
    }

  }
}
