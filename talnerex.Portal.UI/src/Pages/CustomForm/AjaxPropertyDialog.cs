/*
 * Server methods that client script calls through the Ajax library, each with read-write session
 * access. GetContentUrl and GetPopupDialogInfo turn string arguments into GUIDs, flags and
 * numbers, then read type metadata and object values to describe a property dialog.
 * PrepareAddReferencesTicket parses one selected object out of a semicolon-separated string and
 * serializes it. It stores the result in the shared data manager under a new GUID and returns that
 * GUID to the caller.
 */
using System;
using System.Web;
using Ajax;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.Portal.UI.Components;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using ObjectReader = talnerex.SPS.DataLayer.DataReader.ObjectReader;
using SessionManager = talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.Licensing;

namespace talnerex.Portal.UI.Pages.CustomForm
{
    public class AjaxPropertyDialog
    {
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string GetContentUrl(string type, string objId, string read, string service, string contentHeight,
            string languageName, string cultureName, string pageUrl = null)
        {
            // Only the type id is parsed without an explicit fallback. The object and service ids
            // fall back to Guid.Empty, the read flag to false and the height to 0 when they don't
            // parse, and all values then go to PropertyDialogHelper.
            var typeId = ConvertHelper.ParseGuid(type);
            var objectId = ConvertHelper.ParseGuid(objId, Guid.Empty);
            var serviceId = ConvertHelper.ParseGuid(service, Guid.Empty);
            var readOnly = ConvertHelper.ParseBool(read, false);
            var height = ConvertHelper.ParseInt(contentHeight, 0);

            return PropertyDialogHelper.GetContentUrl(typeId, objectId, readOnly, serviceId, height, languageName, cultureName, pageUrl);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static PopupDialogInfo GetPopupDialogInfo(string objectId, string typeId)
        {
            var objId = ConvertHelper.ParseGuid(objectId, Guid.Empty);
            var typId = ConvertHelper.ParseGuid(typeId);

            var typeSettings = SPSDataEngineSchemaReader.TypeGetCultureInfo(typId);

            // The title falls back to "N/A" when the type has no DisplayExpression or the
            // evaluated expression yields no string. For example, culture info "Order" with no
            // expression gives the title "Order: N/A".
            var value = "N/A";
            var dispExp = SPSDataEngineSchemaReader.TypeGetMetaInfo(typId, "DisplayExpression");

            if (!string.IsNullOrEmpty(dispExp))
            {
                value = ConvertHelper.ParseString(ObjectReader.GetValue(typId, objId, dispExp), value);
            }

            return new PopupDialogInfo
            {
                Title = String.Format("{0}: {1}",typeSettings, value),
                Width = SPSDataEngineSchemaReader.TypeGetMetaInfo(typId, "Width"),
                Height = SPSDataEngineSchemaReader.TypeGetMetaInfo(typId, "Height")
            };
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static String GetMultiFragmentPopupInfo(String fragmentId, String classId)
        {
            return String.Empty;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static String PrepareAddReferencesTicket(string requestData)
        {
            // A fresh GUID is the storage key, so each call gets its own entry. When the input
            // can't be parsed, an empty string is stored under it.
            string ticket = Guid.NewGuid().ToString();

            SessionManager.GlobalDataManager.SetData(ticket, SerializeSelectedObjectsToString(requestData));

            return ticket;
        }


        private static String SerializeSelectedObjectsToString(String data)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(data))
            {
                var tokens = data.Split(';');
                // At least four tokens are needed, in the order class id, display string, object
                // id, type id, and any tokens after them are ignored. For "c;Name;o;t" the result
                // holds one entry keyed by the parsed o. With fewer tokens the result stays empty.
                if (tokens.Length > 3)
                {
                    GuidToSelectedObjectInfoHashtable objs = new GuidToSelectedObjectInfoHashtable();
                    SelectedObjectInfo info = new SelectedObjectInfo();
                    info.ObjectClassID = ConvertHelper.ParseGuid(tokens[0], Guid.Empty);
                    info.DisplayString = tokens[1];
                    info.ObjectID = ConvertHelper.ParseGuid(tokens[2], Guid.Empty);
                    info.ObjectTypeID = ConvertHelper.ParseGuid(tokens[3], Guid.Empty);

                    objs.Add(info.ObjectID, info);

                    result = objs.SerializeToString();
                }
            }

            return result;
        }
    }
}
