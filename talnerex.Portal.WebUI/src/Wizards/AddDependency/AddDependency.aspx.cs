/*
 * Lists the kinds of object a dependency can refer to, each with a numeric code.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.JScript;
using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;

using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.Portal.WebUI.Controls.LayerControl;

using Valnonex.Contracts.Platform;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.Wizards.AddDependency
{
    public enum DependentObjectType
    {
        /// <summary>
        /// Service has no initializer and, as the first member, takes the value 0; the other
        /// members step by ten from 10 up to 70.
        /// </summary>
        Service,
        Computer = 10,
        Peripheral = 20,
        NetworkDevice = 30,
        Workplace = 40,
        MobileDevice = 50,
        SIMCard = 60,
        UniversalAsset = 70
    }
}
