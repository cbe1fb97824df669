using System;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Сatalog viewing category filters object.
	/// </summary>
	internal class CatalogAudienceFilters
	{
		/// <summary>
		/// User ID.
		/// </summary>
		public Guid UserId { get; set; }

		/// <summary>
		/// User location ID.
		/// </summary>
		public Guid LocationId { get; set; }

		/// <summary>
		/// User role ID.
		/// </summary>
		public Guid RoleId { get; set; }

		/// <summary>
		/// User organization unit ID.
		/// </summary>
		public Guid OrgUnitId { get; set; }
	}
}
