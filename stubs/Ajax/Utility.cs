// Stand-in for the Ajax.NET library (namespace Ajax: AjaxMethod, Utility.RegisterTypeForAjax), which no registry serves.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Ajax
{
	/// <summary>
	/// Registration of the types whose [AjaxMethod] methods a page calls. The stand-in serves no
	/// client proxy and no remote calls: it only records each registered type, once, for the
	/// application (the page it was registered for does not matter).
	/// </summary>
	public static class Utility
	{
		private static readonly HashSet<Type> RegisteredTypes = new HashSet<Type>();

		public static void RegisterTypeForAjax(Type type)
		{
			RegisterTypeForAjax(type, null);
		}

		public static void RegisterTypeForAjax(Type type, Page page)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			lock (RegisteredTypes)
			{
				RegisteredTypes.Add(type);
			}
		}
	}
}
