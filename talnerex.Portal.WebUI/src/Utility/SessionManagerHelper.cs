/*
 * Wraps the generic session manager so that each collection key names a dictionary from string
 * keys to values of T. Callers give only the value type, and each call forwards its arguments
 * unchanged.
 */
using System.Collections.Generic;
using talnerex.SPS.Utility.SessionManager;

namespace talnerex.Portal.WebUI.Utility
{
	internal static class SessionManagerHelper
	{
		public static T GetValue<T>(string collectionKey, string key)
		{
			return SessionManager<Dictionary<string, T>, string, T>.GetValue(collectionKey, key);
		}

		public static void SetValue<T>(string collectionKey, string key, T value)
		{
			SessionManager<Dictionary<string, T>, string, T>.SetValue(collectionKey, key, value);
		}

		public static bool Delete<T>(string collectionKey, string key)
		{
			return SessionManager<Dictionary<string, T>, string, T>.Delete(collectionKey, key);
		}

		public static void Clear<T>(string collectionKey)
		{
			SessionManager<Dictionary<string, T>, string, T>.Clear(collectionKey);
		}
	}
}
