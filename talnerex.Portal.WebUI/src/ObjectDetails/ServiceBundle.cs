using System;

namespace talnerex.Portal.WebUI.ObjectDetails
{
	/// <summary>
	/// Reuses the Article details; its typeId removes the Bundles relation.
	/// </summary>
	public class ServiceBundle : Article
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceBundle"/> class.
		/// </summary>
		/// <param name="typeId">The type id.</param>
		/// <param name="objectId">The object id.</param>
		public ServiceBundle(Guid typeId, Guid objectId)
			: base(typeId, objectId)
		{
		}
	}
}
