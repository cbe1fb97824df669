/*
 * Converts objects chosen in a browse dialog into a JSON array of ObjectReferenceItemInfo. In each
 * entry, Title is the display string passed through HtmlEncode, and Data is an ObjectInfo built
 * from the object id and object type id.
 */
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.WebUI.Components.Controls.BrowseObjects;
using System.Collections;
using talnerex.SPS.Utility;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.WebUI.Components.Controls.Email;

namespace talnerex.SPS.WebUI.Components.Controls.Email
{
    class TextBoxLinkRefereneBrowseObjectTransferAdapter : IBrowseObjectTransferAdapter
    {
        public string CreateTransferObject(IEnumerable<SelectedObjectInfo> selectedObjects)
        {
           return new DataContractJsonSerializer().ToJson(selectedObjects.Select(so => new ObjectReferenceItemInfo() { Title = so.DisplayString.HtmlEncode(), Data = new ObjectInfo() { ObjectId = so.ObjectID, TypeId = so.ObjectTypeID } }).ToArray());
        }
    }
}
