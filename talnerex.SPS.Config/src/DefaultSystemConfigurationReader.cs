/*
 * Acts as an ISystemConfigurationReader that holds no data: it reports itself as initialized,
 * every getter returns the caller's default, GetAll yields an empty array, and Reload, SetString
 * and Remove change nothing.
 */
using System.Collections.Generic;
using Valnonex.Common.Configuration;

namespace talnerex.SPS.Config
{
	public class DefaultSystemConfigurationReader : ISystemConfigurationReader
	{
		public string ClassName => "";

		public bool IsInitialized => true;

		public IEnumerable<SPSConfigurationItem> GetAll()
		{
			return new SPSConfigurationItem[0];
		}

		public bool GetBoolean(string key, bool defaultValue = false)
		{
			return defaultValue;
		}

		public int GetInt(string key, int defaultValue = -1)
		{
			return defaultValue;
		}

		public string GetString(string key, string defaultValue = null)
		{
			return defaultValue;
		}

		public void Reload()
		{
		}

		public bool Remove(string key)
		{
			// Reports success even though nothing was stored that could be removed.
			return true;
		}

		public void SetString(string key, string value)
		{
		}

	}
}
