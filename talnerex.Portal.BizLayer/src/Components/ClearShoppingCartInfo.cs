using System;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Shopping cart clearing information object.
	/// </summary>
	public class ClearShoppingCartInfo
	{
		/// <summary>
		/// Shopping cart object ID for clearing.
		/// </summary>
		public Guid CartObjectId { get; set; }

		/// <summary>
		/// List of related to target cart objects IDs to remove.
		/// </summary>
		public List<Guid> ItemsToRemove { get; set; }

		/// <summary>
		/// If "True" value specified, all items from target cart will be removed, but cart object will be saved.
		/// </summary>
		/// <remarks>This value should be "True" only in "edit cart" mode.</remarks>
		public bool RemoveAllCartItems { get; set; }

		/// <summary>
		/// If "True" value specified, only items related to object specified in <see cref="ItemsToRemove" /> will be removed. Cart will also be removed of items will be empty.
		/// </summary>
		public bool RemoveRelatedObjects { get; set; }

		/// <summary>
		/// If "True" value specified, all items from all carts will be removed and carts will be cleared. Carts objects will NOT be removed.
		/// </summary>
		public bool ClearContext { get; set; }

		/// <summary>
		/// Initializes a new instance of ClearShoppingCartInfo.
		/// </summary>
		public ClearShoppingCartInfo()
		{
			// Starts with an empty list so callers can add IDs without a null check; a setter call
			// can still replace it with null.
			this.ItemsToRemove = new List<Guid>();
		}
	}
}
