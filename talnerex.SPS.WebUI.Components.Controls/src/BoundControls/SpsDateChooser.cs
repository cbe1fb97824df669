/*
 * Binds a date chooser to one date attribute of the SPSObject held by the nearest bound-controls
 * container. OnInit hooks ValueChanged, which writes edited dates back only after LoadDate has
 * succeeded once and set isBound. OnLoad subscribes to the container's DataObjectChanged, loads
 * the stored date and applies the container's security result, and Apply and Refresh events later
 * reload the date through RefreshControl. OnPreRender shows an error tooltip when the binding is
 * invalid; otherwise it registers the client scripts, the change hooks and a page global holding
 * the current value.
 */
using log4net;
using log4net.Config;
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using Infragistics.WebUI.Misc;
using Infragistics.WebUI.WebSchedule;
using Infragistics.WebUI.WebDataInput;
using talnerex.SPS;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using Infragistics.WebUI.Shared;
using Valnonex.Web.UI.Controls.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class SpsDateChooser : DateChooser.BaseDateChooser, ISPSAttributeControl, ISPSControl
  {
    protected string objectTypeName;
    protected string objectClassName;
    protected string objectAttributeName;

    #region ISPSControl Members

    public virtual void RefreshControl()
    {
      if (Page.IsCallback)
        return;

      // An invalid binding locks the control instead of loading it. A valid binding reloads the
      // value from the object.
      if (!IsValid)
      {
        ReadOnly = true;
      }
      else
      {
        LoadDate();
      }
    }

    #endregion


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

    public bool IsValid
    {
      get { return SPSObjectBoundValidator.IsValid(this); }
    }

    public SPSObject DataObject
    {
      get { return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject; }
    }

    protected ISPSBoundControlsContainer Container
    {
      get
      {
        return SPSBoundControlsContainerHelper.GetContainer(this);
      }
    }

    /// <summary>
    /// Stays false until LoadDate succeeds, which keeps ValueChanged from writing into the object
    /// before it has been read.
    /// </summary>
    bool isBound;
    public SpsDateChooser()
    {
      isBound = false;
      Width = System.Web.UI.WebControls.Unit.Percentage(100);
      // Bounds the selectable range to two centuries. The year drop-down offers 240 years.
      MinDate = new DateTime(1900, 1, 1);
      MaxDate = new DateTime(2100, 1, 1);
      CalendarLayout.DropDownYearsNumber = 240;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      if (this.Container != null)
      {
        this.Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
      }

      if (!IsValid)
      {
        ReadOnly = true;
      }
      else
      {
        object postedValue = Value;
        LoadDate();
        // A date posted on this postback is kept so the change event still sees the user's edit.
        if (Page.IsPostBack && !string.IsNullOrEmpty(Page.Request.Form[UniqueID + "_hidden"]))
          Value = postedValue;
        // The container's security answer becomes the read-only flag.
        ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
      }
    }

    private void LoadDate()
    {
      try
      {
        // A DBNull attribute clears the chooser to null. Any other value is assigned.
        if (DataObject[objectClassName][objectAttributeName] != DBNull.Value)
        {
          // When both sides are dates, Value is reassigned only if they differ, so an equal date
          // is left as it is.
          if (Value is DateTime && DataObject[objectClassName][objectAttributeName] is DateTime)
          {
            if ((DateTime)Value != (DateTime)DataObject[objectClassName][objectAttributeName])
              Value = DataObject[objectClassName][objectAttributeName];
          }
          else
          {
            Value = DataObject[objectClassName][objectAttributeName];
          }
        }
        else
          Value = null;
        // Set only after a successful read. On an exception below it keeps its previous value, so
        // a control that has never bound does not write dates back.
        isBound = true;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(String.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID, SpsClass, SpsAttribute, e), "BOUNDCONTROL");
        ToolTip = talnerex.SPS.WebUI.Resources.GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(e.Message);
      }
    }

    protected override void OnPreRender(EventArgs e)
    {
      if (!IsValid)
      {
        string eMsg = SPSObjectBoundValidator.GetErrorMessage(ID, this);
        System.Diagnostics.Trace.WriteLine(talnerex.SPS.WebUI.Resources.GRM.GetString("Error.Evaluating.Expression") + eMsg, "BOUNDCONTROL");
        ToolTip = talnerex.SPS.WebUI.Resources.GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(eMsg);
      }
      else
      {
        ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/GlobalControl.js", false);
        ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/BoundControls/SpsDateChooser.js", false);
        ClientSideEvents.InitializeDateChooser = "DateChooserInitialized(" + ClientID + ")";

        // Firefox gets input and change listeners on the inner input element plus an OnBlur
        // handler. Other browsers get the onpropertychange attribute.
        if (ClientRequestHelper.IsFirefox(Page))
        {
          RegisterFFOnPropertyChangeScript();
          ClientSideEvents.OnBlur = "OnBlur";
        }
        else
        {
          Attributes.Add("onpropertychange", @"OnChangeHandlerDateChoser(this)");
        }

        // Uses the same global naming as the check box: class Person and attribute Birth give
        // g_Person_Birth.
        string varName = string.Format("g_{0}_{1}", SpsClass, SpsAttribute);

        Attributes.Add("GlobalVar", varName);
        // The global starts as the current Value's string form, or as an empty string when Value
        // is null.
        ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalDateChoserVariable" + this.ClientID, "<script>var "+varName+" = \""+(Value == null ? "" : Value.ToString())+"\";</script>", false);
               
      }

      base.OnPreRender(e);
    }

    private void RegisterFFOnPropertyChangeScript()
    {
      // The listeners sit on the element whose ID is ClientID plus _input. Removing _input from
      // that ID finds the outer chooser element that the handler expects.
      Page.ClientScript.RegisterStartupScript(GetType(), "RegisterOnPropertyChangeEvent" + this.ClientID,
  string.Format(@"var oElement = document.getElementById('{0}');
				if (oElement)
				{{
					oElement.addEventListener('input', function () 
					{{ 
						ChangeHandlerDateChoser(document.getElementById(this.id.replace('_input','')));
					}},false);
					oElement.addEventListener('change', function () 
					{{ 
						ChangeHandlerDateChoser(document.getElementById(this.id.replace('_input','')));
					}},false);
				}}", this.ClientID + "_input"), true);

    }
    protected override void OnInit(EventArgs e)
    {
      base.ValueChanged += new Infragistics.WebUI.WebSchedule.WebDateChooser.ValueChangedEventHandler(SpsDateChooser_ValueChanged);
      base.OnInit(e);
      SPSBoundControlsHelper.UpdateRequiredState<SpsDateChooser>(this, null);
    }

    void SpsDateChooser_ValueChanged(object sender, WebDateChooser.WebDateChooserEventArgs e)
    {
      // Changes are ignored until LoadDate has bound the control at least once.
      if (isBound)
      {
        try
        {
          // DateTime values are written as they are, null or DBNull clears the attribute, and
          // anything else is only traced.
          if (e.Value is DateTime)
          {
            DataObject[objectClassName][objectAttributeName] = e.Value;
          }
          else if (e.Value == null || e.Value == DBNull.Value)
            DataObject[objectClassName][objectAttributeName] = DBNull.Value;
          else
            System.Diagnostics.Trace.WriteLine("BOUNDCONTROLS: Invalid date retrieved in SpsDateChooser control.", "ERROR");
        }
        catch (Exception eFailure)
        {
          string exceptionString = string.Format("\n{0}", eFailure.Message);
          // The newline-prefixed message is put in front of the row's existing RowError unless it
          // is already there. Existing error A and message B give newline, B, newline, A, and the
          // same message is never added twice.
          if (DataObject[objectClassName].RowError.IndexOf(exceptionString) < 0)
          {
            exceptionString += string.Format("\n{0}", DataObject[objectClassName].RowError);
            DataObject[objectClassName].RowError = exceptionString;
          }
        }
      }
    }

    void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
    {
      // Only Apply and Refresh events reload the date.
      if (e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.ApplyFired || e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.RefreshFired)
      {
        RefreshControl();
      }
    }
  }
}
