/*
 * Builds the dialog content url from a PropertyDialogInfo each time ContentQuery is read: the
 * three fixed arguments first, then the info's other non-null parameters url-encoded, then the two
 * extra query strings appended as given. ContentPathURL is virtual, so a derived helper can point
 * at another page.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// Url of the property dialog content page (DialogContentContainer.aspx) for a PropertyDialogInfo:
    /// ObjectTypeID, ObjectID and Action (CREATE or MODIFY, the two actions the dialog reads), the
    /// info's other set parameters, then its additional query string and the one given here.
    /// </summary>
    public class ContentPathHelper : IContentPathHelper
    {
        private readonly PropertyDialogInfo _info;
        private readonly string _additionalQueryString;

        public ContentPathHelper(PropertyDialogInfo info)
            : this(info, null)
        { }

        public ContentPathHelper(PropertyDialogInfo info, string additionalQueryString)
        {
            _info = info;
            _additionalQueryString = additionalQueryString;
        }

        protected virtual string ContentPathURL
        {
            get { return "/SPS/Controls/Dialogs/PropertyDialogs/DialogContentContainer.aspx"; }
        }

        public string ContentQuery
        {
            get
            {
                // TypeID, ObjectID and Action come from the info's typed getters, so a missing or
                // mistyped entry is written as an empty Guid, or as Action=Create.
                var args = new List<string>
                {
                    "ObjectTypeID=" + _info.TypeID,
                    "ObjectID=" + _info.ObjectID,
                    "Action=" + (IsCreateAction(_info.Action) ? "Create" : "Modify")
                };
                foreach (var parameter in _info.Parameters)
                {
                    // Null values and the three fixed keys are skipped, so no key is written
                    // twice.
                    if (parameter.Value == null || parameter.Key == "ObjectTypeID" || parameter.Key == "ObjectID" || parameter.Key == "Action")
                        continue;
                    // Only values are encoded; keys and the extra query strings must already be
                    // encoded.
                    args.Add(parameter.Key + "=" + HttpUtility.UrlEncode(Convert.ToString(parameter.Value)));
                }
                if (!string.IsNullOrEmpty(_info.AdditionalQueryString))
                    args.Add(_info.AdditionalQueryString);
                if (!string.IsNullOrEmpty(_additionalQueryString))
                    args.Add(_additionalQueryString);
                return ContentPathURL + "?" + string.Join("&", args.ToArray());
            }
        }

        private static bool IsCreateAction(FormAction action)
        {
            // Every other action is written as Modify.
            return action == FormAction.Create || action == FormAction.NewForm || action == FormAction.CreationDialog;
        }
    }
}
