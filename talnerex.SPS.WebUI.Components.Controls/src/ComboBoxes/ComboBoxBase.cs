using System.Web.UI;
using Telerik.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;


namespace talnerex.SPS.WebUI.Components.Controls.ComboBoxes
{
	/// <summary>
	/// RadComboBox derived class that adds some required features.
	/// </summary>
    public class ComboBoxBase : RadComboBox
	{
	}
}
