// Stand-in for the Ajax.NET library (namespace Ajax: AjaxMethod, Utility.RegisterTypeForAjax), which no registry serves.
using System;

namespace Ajax
{
	/// <summary>
	/// How much session state an Ajax method call needs.
	/// </summary>
	public enum HttpSessionStateRequirement
	{
		None,
		Read,
		ReadWrite
	}

	/// <summary>
	/// Marks a method as callable from the page's script through the type's registered Ajax proxy.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AjaxMethodAttribute : Attribute
	{
		public AjaxMethodAttribute()
			: this(HttpSessionStateRequirement.None)
		{
		}

		public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState)
		{
			RequireSessionState = requireSessionState;
		}

		public HttpSessionStateRequirement RequireSessionState { get; private set; }
	}
}
