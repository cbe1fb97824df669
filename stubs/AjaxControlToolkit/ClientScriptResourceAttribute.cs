// Stand-in for AjaxControlToolkit's ClientScriptResourceAttribute (AjaxControlToolkit), which no registry serves.
// Names the client component type of a control and the embedded script resource that defines it.
using System;

namespace AjaxControlToolkit
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ClientScriptResourceAttribute : Attribute
	{
		public ClientScriptResourceAttribute(string componentType, string resourcePath)
		{
			ComponentType = componentType;
			ResourcePath = resourcePath;
		}

		/// <summary>Client (script) type of the component.</summary>
		public string ComponentType { get; private set; }

		/// <summary>Name of the script resource, without the ".js" extension.</summary>
		public string ResourcePath { get; private set; }
	}
}
