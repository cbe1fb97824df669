/*
 * Binds an ASP.NET check box to one attribute of the SPSObject held by the nearest bound-controls
 * container, storing checked as 1 and unchecked as 0. OnInit hooks the Load and CheckedChanged
 * handlers. The Load handler reads the stored value, applies the container's security result and
 * updates a dependent child control; CheckedChanged writes the value back and updates the child
 * again. OnLoad subscribes to the container's DataObjectChanged, so Apply and Refresh events
 * reload the box. OnPreRender either locks an unbindable box and shows an error tooltip, or emits
 * the client script hooks and attributes.
 */
using log4net;
using log4net.Config;
using System;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using talnerex.SPS;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using Valnonex.Web.UI.Controls.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class SpsCheckBox : CheckBox, ISPSAttributeControl, ISPSControl
  {
    protected string objectTypeName;
    protected string objectClassName;
    protected string objectAttributeName;
    [Browsable(true)]
    [Category("SPS Data Source")]
    [Description("The object type within the SPS database that is to be bound to the control.")]
    public string SpsType
    {
      get { return objectTypeName; }
      set { objectTypeName = value; }
    }
    [Browsable(true)]
    [Category("SPS Data Source")]
    [Description("The object class that contains the attribute to be bound to the control.")]
    public string SpsClass
    {
      get { return objectClassName; }
      set { objectClassName = value; }
    }
    [Browsable(true)]
    [Category("SPS Data Source")]
    [Description("The attribute to be bound to the control.")]
    public string SpsAttribute
    {
      get { return objectAttributeName; }
      set { objectAttributeName = value; }
    }

    /// <summary>
    /// Recomputed by the validator on every read. Most members check it before touching DataObject.
    /// </summary>
    public bool IsValid
    {
      get { return SPSObjectBoundValidator.IsValid(this); }
    }

    protected string childControlID;
    [Browsable(true)]
    [Category("SPS Behavior")]
    [Description("The ID of the control being disabled/enabled depending if the checkbox is checked or not.")]
    public string ChildControlID
    {
      get { return childControlID; }
      set { childControlID = value; }
    }

    public bool InvertChildControlState
    {
      get
      {
        // The default is stored through the setter first so that the cast below never unboxes
        // null.
        if (ViewState["InvertChildControlState"] == null) InvertChildControlState = false;
        return (bool)ViewState["InvertChildControlState"];
      }

      set { ViewState["InvertChildControlState"] = value; }
    }

    public SPSObject DataObject
    {
      get
      {
        // The container is looked up again on each access. With no container ancestor, this
        // dereferences null and throws.
        return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
      }
    }

    protected ISPSBoundControlsContainer Container
    {
      get
      {
        return SPSBoundControlsContainerHelper.GetContainer(this);
      }
    }

    [Browsable(true)]
    [DefaultValue(false)]
    [Category("SPS Behavior")]
    [Description("True if the control cannot be changed.")]
    public bool ReadOnly
    {
      get
      {
        // ReadOnly is only the inverse of Enabled, so setting either one changes the other.
        return !Enabled;
      }
      set
      {
        Enabled = !value;
      }
    }

    public virtual void RefreshControl()
    {
      if (Page.IsCallback)
        return;

      if (IsValid)
      {
        // Only a stored value that parses to 1 checks the box. Because 0 is the fallback, any
        // other value unchecks it.
        Checked = ConvertHelper.ParseInt(DataObject[objectClassName][objectAttributeName], 0)==1;
      }
      else
      {
        ReadOnly = true;
      }
    }

    public override string ToolTip
    {
      get
      {
        // An empty tooltip falls back to the caption text.
        if (string.IsNullOrEmpty(base.ToolTip))
        {
          return this.Text;
        }
        return base.ToolTip;
      }
      set
      {
        base.ToolTip = value;
      }
    }

    public SpsCheckBox()
    {
      Width = Unit.Percentage(100);
    }

    protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
    {
      // A disabled box posts no value. Returning false here keeps Checked as loaded and raises no
      // CheckedChanged, instead of letting the missing value count as unchecked.
      if (!Enabled && postCollection[postDataKey] == null)
        return false;

      return base.LoadPostData(postDataKey, postCollection);
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      Load += new EventHandler(SpsCheckBox_Load);
      CheckedChanged += new EventHandler(SpsCheckBox_CheckedChanged);

      // The CSS class is set at init, so any class given in markup is overwritten.
      CssClass = "SpsCheckBox";
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      if (this.Container != null)
      {
        // This subscription happens after base.OnLoad, which has already run the Load handler for
        // this request.
        this.Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
      }
    }

    protected override void OnPreRender(EventArgs e)
    {
      if (!IsValid)
      {
        ReadOnly = true;
        string eMsg = SPSObjectBoundValidator.GetErrorMessage(ID, this);
        ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(eMsg);
        System.Diagnostics.Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression") + eMsg, "BOUNDCONTROL");
      }
      else
      {
        ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/BoundControls/SpsCheckbox.js", false);

        // Firefox gets a change listener from a startup script, while other browsers get the
        // onpropertychange attribute. Both hand the change to the client script file registered
        // above.
        if (ClientRequestHelper.IsFirefox(Page))
        {
          RegisterFFOnPropertyChangeScript();
        }
        else
        {
          InputAttributes.Add("onpropertychange", @"OnChangeHandlerCheckbox(this)");
        }
          

        // Names a client global built from class and attribute: class Person and attribute Active
        // give g_Person_Active.
        InputAttributes.Add("GlobalVar", string.Format("g_{0}_{1}", this.SpsClass, this.SpsAttribute));
      }

      base.OnPreRender(e);

      // These are set after base.OnPreRender and outside the validity check, so even an invalid
      // box carries its class and attribute names.
      InputAttributes["ClassName"] = SpsClass;
      InputAttributes["AttributeName"] = SpsAttribute;
    }

    private void RegisterFFOnPropertyChangeScript()
    {
      // The script key includes ClientID, so each check box registers its own listener once.
      Page.ClientScript.RegisterStartupScript(GetType(), "RegisterOnPropertyChangeEvent" + ClientID,
    string.Format(@"var oElement = document.getElementById('{0}');
				if (oElement)
				{{
					oElement.addEventListener('change', function () 
					{{ 
						ChangeHandlerCheckbox(this);
					}},false);
				}}", ClientID), true);

    }

    void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
    {
      // Only Apply and Refresh events reload the box. Other container events leave it unchanged.
      if (e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.ApplyFired || e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.RefreshFired)
      {
        RefreshControl();
      }
    }

    void SpsCheckBox_Load(object sender, EventArgs e)
    {
      if (IsValid)
      {
        // No form value under UniqueID means either a first load or an unchecked box on postback.
        // The stored value is read only in that case.
        if (Page.Request.Form[UniqueID] == null)
        {
          // Because == binds tighter than |, this can only turn the box on. A box that is already
          // checked stays checked even if the stored value is not 1.
          Checked = Checked | DataObject[objectClassName][objectAttributeName].ToString() == "1";
        }
        // The container's security answer becomes the read-only flag, so a true result locks the
        // box.
        ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);

        SetChildControl();
      }
    }

    void SpsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        // Stores 1 or 0, matching the 1 that RefreshControl and the Load handler test for.
        DataObject[objectClassName][objectAttributeName] = Checked ? 1 : 0;
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine("Failed to set data for checkbox. ID = " + ID + " , Class = " + SpsClass + ", Attribute = " + SpsAttribute + ". " + ex.ToString(), "BOUNDCONTROL");
        // A failed write is reported on the tooltip, but the child control is still updated below.
        ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
      }

      SetChildControl();
    }

    public void SetChildControl()
    {
      if (ChildControlID != null && ChildControlID != string.Empty)
      {
        // Works as Checked XOR InvertChildControlState. A checked box without inversion enables
        // the child; a checked box with inversion disables it.
        bool enableChildControl = (Checked && !InvertChildControlState) || (!Checked && InvertChildControlState);
        // The child is looked up under the box's Parent. If nothing is found, none of the branches
        // match and nothing changes.
        Control child = Parent.FindControl(ChildControlID);


        if (child is SpsTextBox)
        {
          SpsTextBox sc = (SpsTextBox)child;
          sc.ReadOnly = !enableChildControl;

          // Disabling a text box clears its text and sets the bound attribute to DBNull, so the
          // stored value is cleared along with the display.
          if (!enableChildControl)
          {
            sc.Text = string.Empty;
            DataObject[sc.SpsClass][sc.SpsAttribute] = DBNull.Value;
          }
        }
        else if (child is SpsTextBoxLink)
        {
          SpsTextBoxLink sc = (SpsTextBoxLink)child;
          sc.ReadOnly = !enableChildControl;
          // Disabling a link box resets its reference to Guid.Empty.
          if (!enableChildControl)
            sc.ReferencedFragmentID = Guid.Empty;
        }
        else if (child is WebControl)
        {
          // Any other web control is only enabled or disabled, and its value is left untouched.
          WebControl c = (WebControl)child;
          c.Enabled = enableChildControl;
        }
      }
    }
  }
}
