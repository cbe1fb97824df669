/*
 * Holds the width, height and target of an object dialog as plain get/set properties over three
 * private fields. Nothing is validated, computed or raised when these values change.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;


namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class ObjectDialog
  {
    #region Variables
    Unit _Width;
    Unit _Height;
    /// <summary>
    /// Set independently of the size. The class itself never reads any of these values.
    /// </summary>
    ObjectDialogTarget _Target;
    #endregion
    #region Properties

    public Unit Width
    {
      get
      {
        return _Width;
      }
      set
      {
        _Width = value;
      }
    }

    public Unit Height
    {
      get
      {
        return _Height;
      }
      set
      {
        _Height = value;
      }
    }

    public ObjectDialogTarget Target
    {
      get
      {
        return _Target;
      }
      set
      {
        _Target = value;
      }
    }
    #endregion
  }
}
