/*
 * Keeps per-dialog values in SessionManager.ApplicationManager under one entry per dialog, whose
 * name GetDialogSessionKey builds from the dialog's Guid. Every public method goes through that
 * name. Single values are read and written by string key, and whole dictionaries can be replaced
 * or fetched. The entry can be cleared from server code by Guid or from an Ajax call by string id.
 * Single-value writes accept only serializable types.
 */
using Ajax;
using System;
using System.Collections.Generic;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using SessionManager = talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class SessionDataContainerHelper
    {
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(SessionDataContainerHelper));

        public static T GetSessionData<T>(Guid sessionId, string key)
        {
            string sessKey = GetDialogSessionKey(sessionId);
            object data = null;
            try
            {
                data = SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.GetValue(sessKey, key);
            }
            catch (Exception e)
            {
                // If GetValue throws but the key does exist, the error is swallowed and data stays
                // null, so the caller gets default(T).
                if (!SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.ContainsKey(sessKey, key))
                {
                    throw new ArgumentException(string.Format("There are no session data exists for sessionId - '{0}', key - '{1}'",
                        sessionId, key), "sessionId", e);
                }
            }

            if (data == null)
            {
                return default(T);
            }

            // A stored value of another type makes this cast throw InvalidCastException.
            return (T)data;
        }

        static string GetDialogSessionKey(Guid sessionId)
        {
            // The result is "Dialog_" followed by the Guid's default hyphenated text, so each
            // dialog gets its own entry.
            return string.Format("Dialog_{0}", sessionId);
        }

        public static T SetSessionData<T>(Guid sessionId, string key, T sessionData)
        {
            // The check is on the declared T, not on the runtime type of sessionData, and it runs
            // before anything is stored.
            CheckType(typeof(T));

            object prvVal = SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.SetValue(GetDialogSessionKey(sessionId), key, sessionData);

            // For a value-type T, a null result and a stored zero both come back as the same
            // default.
            if (prvVal == null)
            {
                return default(T);
            }

            return (T)prvVal;
        }

        public static Dictionary<string, object> SetCollection(Guid sessionId, Dictionary<String, object> collection)
        {
            return SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.SetCollection(GetDialogSessionKey(sessionId), collection);
        }

        public static Dictionary<string, object> GetCollection(Guid sessionId)
        {
            return SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.GetCollection(GetDialogSessionKey(sessionId));
        }

        public static void Clear(Guid sessionId)
        {
            SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.Clear(GetDialogSessionKey(sessionId));
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void ClearSession(string sessionId)
        {
            // Guid.Empty is the fallback and is rejected below, so unparsable text and an explicit
            // empty Guid fail alike.
            Guid sessId = ConvertHelper.ParseGuid(sessionId, Guid.Empty);
            if (sessId == Guid.Empty)
            {
                throw new ArgumentException(string.Format("Invalid session Id - '{0}'", sessionId), "sessionId");
            }
            SessionManager.ApplicationManager<Dictionary<string, object>, string, object>.Clear(GetDialogSessionKey(sessId));
        }

        private static void CheckType(Type type)
        {
            if (!type.IsSerializable)
            {
                // The resource text is used as a format string with the rejected type inserted.
                throw new Exception(string.Format(_resource.GetTypeString("Error.Serializable"), type));
            }
        }
    }
}
