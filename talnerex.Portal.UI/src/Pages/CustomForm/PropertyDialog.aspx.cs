/*
 * Declares no members of its own, so at this level it behaves exactly like BasePage.
 */
using System.Web;
using Ajax;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.Portal.UI.Components;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using DataReader = talnerex.SPS.DataLayer.DataReader;
using ObjectReader = talnerex.SPS.DataLayer.DataReader.ObjectReader;

namespace talnerex.Portal.UI.Pages.CustomForm
{
    public class PropertyDialog : BasePage
    {
    }
}
