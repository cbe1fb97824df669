/*
 * Serves as the ancestor that bound controls find by walking up the control tree, giving them a
 * shared SPSObject and a Key to select it by. WriteSpsObject saves that object and then raises
 * DataObjectChanged to the subscribed controls. LoadSpsObject replaces the object with a fresh
 * copy read by its type and ID. SpsObject must be assigned before ObjectID, ObjectTypeID,
 * WriteSpsObject or LoadSpsObject are used.
 */
using log4net;
using log4net.Config;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  /// <summary>
  /// This control must be used as a top parent control for bound controls.
  /// </summary>
  public class SpsControlContainer : BaseUserControl, ISPSBoundControlsContainer
  {
    protected string key;
    protected SPSObject spsObject;
    protected bool readOnly;

    public SpsControlContainer()
    {
      readOnly = false;
      // With a null key, a lookup for any non-null key skips this container until Key is set.
      key = null;
    }

    public event DataObjectChangedEventHandler DataObjectChanged;
    #region ISPSBoundControlsContainer Members

    public string Key
    {
      get
      {
        return key;
      }
      set
      {
        key = value;
      }
    }

    public SPSObject SpsObject
    {
      get
      {
        return spsObject;
      }
      set
      {
        spsObject = value;
      }
    }

    public Guid ObjectID
    {
      get
      {
        return spsObject.ID;
      }
    }

    public Guid ObjectTypeID
    {
      get
      {
        return spsObject.TypeID;
      }
    }

    public int FragmentIndex
    {
      get
      {
        return 0;
      }
    }

    public bool ReadOnly
    {
      get
      {
        return readOnly;
      }
      set
      {
        readOnly = value;
      }
    }

    public bool CheckSecurity(ISPSAttributeControl control)
    {
      // Always returns false, whatever ReadOnly holds, so controls that take their read-only flag
      // from this result stay editable.
      return false;
    }
    #endregion

    #region ISPSControlContainer Members

    public SPSObject AttachedObject
    {
      get { return SpsObject; }
    }

    public void WriteSpsObject()
    {
      spsObject.Update();
      // The event is raised only after Update returns. If Update throws, no subscriber is
      // notified.
      if (DataObjectChanged != null)
      {
        this.DataObjectChanged(this, new DataObjectChangedEventArgs(spsObject));
      }
    }

    public void LoadSpsObject()
    {
      // Builds a new instance, so references to the previous SpsObject held elsewhere are not
      // refreshed.
      SpsObject = ObjectRequest.GetSPSObject(SpsObject.TypeID, SpsObject.ID);
    }
    #endregion
  }
}
