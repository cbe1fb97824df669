/*
 * Declares an empty public class with no members.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class SpsClassPanel
  {


  }
}
