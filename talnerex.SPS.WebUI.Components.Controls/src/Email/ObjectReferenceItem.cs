/*
 * Reference item whose Data is an ObjectInfo and which, when the base class asks, serializes that
 * Data with the data-contract JSON serializer.
 */
using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.Utility;
using Valnonex.Portal.PortalPages.References;
using talnerex.SPS.WebUI.Components.Controls.Email;
using System.Web.UI.HtmlControls;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.WebUI.Components.Controls.Email
{
    public class ObjectReferenceItem : ReferenceItem<ObjectInfo>
    {
        protected override string SerializeDataProperty()
        {
            return JavaScriptSerializerFactory.GetDataContractJsonSerializer().ToJson(this.Data);
        }
    }
}
