using System.Reflection;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// When a resource is missing the result comes straight from GRM; arguments are only applied to
	/// a non-empty message.
	/// </summary>
	internal class ResourceHelper
	{
		/// <summary>
		/// This methods tries to find a resource identified by it's key in the executing assembly.
		/// If no resource exists the key is a returned as result.
		/// </summary>
		/// <param name="resourceType">Type of the class you want to get the resource from</param>
		/// <param name="key"> </param>
		/// <param name="args"> </param>
		/// <returns></returns>
		internal static string GetString(System.Type resourceType, string key, params object[] args)
		{
			string message = Valnonex.Resources.GRM.GetString(resourceType, key);
			// Unlike the overloads below, an empty args array still goes through GetFormat.
			if (!string.IsNullOrEmpty(message) && args != null)
			{
				return Valnonex.Resources.GRM.GetFormat(message, args);
			}
			return message;
		}

		internal static string GetString(string typeName, string key, params object[] args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string message = Valnonex.Resources.GRM.GetString(executingAssembly, typeName, key);
			if (!string.IsNullOrEmpty(message) && args != null && args.Length != 0)
			{
				return Valnonex.Resources.GRM.GetFormat(message, args);
			}
			return message;
		}

		internal static string GetStringByName(string resourceName, params object[] args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string message = Valnonex.Resources.GRM.GetString(executingAssembly, resourceName);
			if (!string.IsNullOrEmpty(message) && args != null
				&& args.Length != 0)
			{
				return Valnonex.Resources.GRM.GetFormat(message, args);
			}
			return message;
		}
	}
}
