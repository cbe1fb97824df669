/*
 * Reads the page request once, at construction, and packs the known dialog parameters and the
 * leftover query-string pairs into a PropertyDialogInfo. GetEmptyParametersCollection seeds a
 * fixed set of names with null, and LoadParametersFromQueryString overwrites them with parsed
 * values. PrepareAdditionalQueryString then skips exactly those names, so a new parameter must
 * also be added to the seed dictionary to keep it out of the extra string. With no page, the
 * public field stays null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.Utility;
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// Допоміжний клас для читання параметрів запиту і формування PropertyDialogInfo
    /// </summary>
    public class DataRequestHelper
    {
        /// <summary>
        /// Page whose Request supplies every value; it is used only while the constructor runs.
        /// </summary>
        private readonly Page _page;

        /// <summary>
        /// Built by the constructor; null when the helper was created with a null page.
        /// </summary>
        public PropertyDialogInfo PropertyDialogInfo;

        public DataRequestHelper(Page page)
        {
            _page = page;
            // All parsing happens here, so PropertyDialogInfo is ready as soon as the constructor
            // returns.
            LoadParametersFromQueryString();
        }

        /// <summary>
        /// Зчитування параметрів з QueryString
        /// </summary>

        private void LoadParametersFromQueryString()
        {
            if (_page == null) return;

            // HttpRequest's indexer searches the query string, form, cookies and server variables
            // in turn, so these values need not come from the URL.
            var query = _page.Request;

            // заповнюємо всі можливі параметри переходу із списку, які потім передаємо до обробників
            var basicParameters = GetEmptyParametersCollection();
            // Guid.Empty is passed as the fallback for all four ids.
            basicParameters["ObjectTypeID"] = ConvertHelper.ParseGuid(query["ObjectTypeID"], Guid.Empty);
            basicParameters["ObjectID"] = ConvertHelper.ParseGuid(query["ObjectID"], Guid.Empty);
            basicParameters["ASQLSessionID"] = ConvertHelper.ParseGuid(query["ASQLSessionID"], Guid.Empty);
            basicParameters["ObjectClassID"] = ConvertHelper.ParseGuid(query["ObjectClassID"], Guid.Empty);
            basicParameters["SearchObjectsCount"] = ConvertHelper.ParseInt(query["SearchObjectsCount"]);
            basicParameters["RowPosition"] = ConvertHelper.ParseInt(query["RowPosition"]);
            // Lowercased before parsing, and a missing value becomes an empty string rather than
            // null.
            var isNext = query["IsNext"];
            isNext = string.IsNullOrEmpty(isNext) ? string.Empty : isNext.ToLower();
            basicParameters["IsNext"] = ConvertHelper.ParseBool(isNext);

            var useArchivedData = query["useArchivedData"];
            useArchivedData = string.IsNullOrEmpty(useArchivedData) ? string.Empty : useArchivedData.ToLower();
            basicParameters["UseArchivedData"] = ConvertHelper.ParseBool(useArchivedData);

            // Free-text values are passed through HtmlEncode before being stored.
            basicParameters["Title"] = ConvertHelper.ParseString(query["Title"]).HtmlEncode();

            var actionString = query["Action"];
            actionString = string.IsNullOrEmpty(actionString) ? string.Empty : actionString.ToUpper();
            // Only "MODIFY", in any letter case, selects Modify; any other value, or a missing
            // one, gives Create.
            basicParameters["Action"] = actionString == "MODIFY" ? FormAction.Modify : FormAction.Create;

            var quickFilterTabId = ConvertHelper.ParseGuid(query["QuickFilterTabId"], Guid.Empty);
            // Guid.Empty is mapped to null, so consumers see no tab rather than an empty id.
            basicParameters["QuickFilterTabId"] = quickFilterTabId == Guid.Empty ? null : (Guid?)quickFilterTabId;

            basicParameters["NeedResultClass"] = ConvertHelper.ParseString(query["NeedResultClass"]).HtmlEncode();
            basicParameters["UserParameter"] = ConvertHelper.ParseString(query["UserParameter"]).HtmlEncode();

            var returnValueExt = actionString = query["ReturnValueExt"];
            // When ReturnValueExt is absent the entry stays null; when it is unparsable, TryParse
            // leaves false.
            if (!string.IsNullOrEmpty(returnValueExt))
            {
                bool isReturnValueExt;
                bool.TryParse(returnValueExt.ToLower(), out isReturnValueExt);
                basicParameters["ReturnValueExt"] = isReturnValueExt;
            }

            var enableCreateNewObject = query["EnableCreateNewObject"];
            // Creation stays enabled unless metadata or an explicit parameter says otherwise.
            bool? isCreateNewObjectEnabled = true;
            if (string.IsNullOrEmpty(enableCreateNewObject))
            {
                // The cast cannot fail here, because ObjectTypeID was set to a Guid above.
                var objectTypeIDs = new[] { (Guid)basicParameters["ObjectTypeID"] };
                var infos = TypesHelper.GetMetaInfo(objectTypeIDs);
                // If metadata is null or empty the default true remains; a null first entry yields
                // false.
                if (infos != null && infos.Length != 0)
                    isCreateNewObjectEnabled = infos[0] != null && !infos[0].DisableUINew;
            }
            else
            {
                bool parsedEnableCreateNewObject;
                bool.TryParse(enableCreateNewObject.ToLower(), out parsedEnableCreateNewObject);
                isCreateNewObjectEnabled = parsedEnableCreateNewObject;
            }
            basicParameters["EnableCreateNewObject"] = isCreateNewObjectEnabled;

            var fromActivity = query["FromActivity"];
            // These four integers stay null when absent and become 0 when present but unparsable.
            if (!string.IsNullOrEmpty(fromActivity))
            {
                int parsedFromActivity;
                int.TryParse(fromActivity, out parsedFromActivity);
                basicParameters["FromActivity"] = parsedFromActivity;
            }

            var fromIncident = query["FromIncident"];
            if (!string.IsNullOrEmpty(fromIncident))
            {
                int parsedFromIncident;
                int.TryParse(fromIncident, out parsedFromIncident);
                basicParameters["FromIncident"] = parsedFromIncident;
            }

            var fromTemplate = query["FromTemplate"];
            if (!string.IsNullOrEmpty(fromTemplate))
            {
                int parsedFromTemplate;
                int.TryParse(fromTemplate, out parsedFromTemplate);
                basicParameters["FromTemplate"] = parsedFromTemplate;
            }

            var state = query["State"];
            if (!string.IsNullOrEmpty(state))
            {
                int parsedState;
                int.TryParse(state, out parsedState);
                basicParameters["State"] = parsedState;
            }

            // Only the raw QueryString is scanned for extra pairs, not form or cookie values.
            PropertyDialogInfo = new PropertyDialogInfo(basicParameters, PrepareAdditionalQueryString(basicParameters, query.QueryString));
        }

        private static Dictionary<string, object> GetEmptyParametersCollection()
        {
            // Every known key starts as null, so consumers can index any of them without a
            // missing-key check. The keys also act as the exclusion list for the extra query
            // string.
            var result = new Dictionary<string, object>
            {
                {"ObjectTypeID", null},
                {"ObjectID", null},
                {"ASQLSessionID", null},
                {"ObjectClassID", null},
                {"SearchObjectsCount", null},
                {"RowPosition", null},
                {"IsNext", null},
                {"Title", null},
                {"Action", null},
                {"QuickFilterTabId", null},
                {"NeedResultClass", null},
                {"UserParameter", null},
                {"ReturnValueExt", null},
                {"EnableCreateNewObject", null},
                {"FromActivity", null},
                {"FromIncident", null},
                {"FromTemplate", null},
                {"State", null},
                {"UseArchivedData", null}
            };
            return result;
        }

        private static String PrepareAdditionalQueryString(Dictionary<string, object> basicParameters, NameValueCollection queryCollection)
        {
            var additionalQuery = new StringBuilder();
            // Query segments without "=" are listed under a null key, which the check below skips.
            foreach (string key in queryCollection.Keys)
            {
                // The dictionary uses the default case-sensitive comparer, so a key is skipped
                // only when its spelling matches exactly.
                if (key == null || basicParameters.ContainsKey(key))
                {
                    continue;
                }
                if (additionalQuery.Length > 0)
                {
                    additionalQuery.Append("&");
                }
                // Only the value is encoded. For "?ObjectID=…&Mode=x&Tab=2" the result is
                // "Mode=x&Tab=2".
                additionalQuery.AppendFormat("{0}={1}", key, queryCollection[key].HtmlEncode());
            }
            return additionalQuery.ToString();
        }
    }
}
