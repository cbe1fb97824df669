using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.Adapters;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Summary description for PortalTextBox.
    /// </summary>
    public class PortalTextBox : TextBox
    {
      /// <summary>
      /// Css class used for disabled state
      /// </summary>
      public string DisabledCssClass
      {
        get
        {
          if (ViewState["DisabledCssClass"] is String)
            return (String)ViewState["DisabledCssClass"];
          return string.Empty;
        }
        set
        {
          ViewState["DisabledCssClass"] = value;
        }
      }

      /// <summary>
      /// Force to render css class in IE browser, since it does not work for disabled and readonly textboxes
      /// </summary>
      /// <param name="writer">HTML text writer instance</param>
      protected override void  Render(HtmlTextWriter writer)
      {
        // Appends DisabledCssClass only while rendering. Example: "box" with "dis" gives "box
        // dis".
        string originalClass = CssClass;
        if((ReadOnly || !Enabled)
           && DisabledCssClass.Length > 0)
        {
          // store css class to be restored later
          string disabledClass = originalClass;
          if (disabledClass.Length > 0)
            disabledClass += " ";
          disabledClass += DisabledCssClass;
          // force apply to class attribute
          CssClass = disabledClass;
        }
        // The original class is restored after Render so the extra class is not kept on the
        // control.
        base.Render(writer);
        // restore css class (if someone refer to specific control itself via [ClientId].CssClass)
        CssClass = originalClass;
      }
    }
}
