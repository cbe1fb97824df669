using System;

namespace talnerex.Portal.WebUI.ObjectDetails
{
	/// <summary>
	/// Reuses the Article details; relation filtering depends on typeId.
	/// </summary>
	public class ConfigurationGroup : Article
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationGroup"/> class.
		/// </summary>
		/// <param name="typeId">The type id.</param>
		/// <param name="objectId">The object id.</param>
		public ConfigurationGroup(Guid typeId, Guid objectId)
			: base(typeId, objectId)
		{
		}
	}
}
