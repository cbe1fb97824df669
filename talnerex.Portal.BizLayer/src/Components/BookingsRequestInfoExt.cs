/*
 * Extends the bookings request contract with a collection of parameters for its where-expression.
 * It can be built empty or copied from an existing request, and in both cases WhereParameters
 * starts as an empty collection that the caller fills after construction.
 */
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Extension to provide extra parameters for where-expression.
	/// </summary>
	internal class BookingsRequestInfoExt : BookingsRequestInfo
	{
		/// <summary>
		/// Where-expression parameters.
		/// </summary>
		public AsqlParameterCollection WhereParameters { get; } = new AsqlParameterCollection();

		/// <summary>
		/// Leaves every inherited request setting at its default; the copying constructor chains
		/// here first.
		/// </summary>
		public BookingsRequestInfoExt()
		{
		}

		/// <summary>
		/// Initializes a new instance of BookingsRequestInfoExt.
		/// </summary>
		/// <param name="info">Information object, containing base parameters.</param>
		public BookingsRequestInfoExt(BookingsRequestInfo info)
			: this()
		{
			// Each inherited setting is copied one by one, so a BookingsRequestInfo property not
			// assigned below keeps its default in the copy. A new base property needs its own line
			// here. A null info fails at this first access.
			this.UserId = info.UserId;
			this.OrderObjectId = info.OrderObjectId;
			this.WhereExpression = info.WhereExpression;
			this.OrderBy = info.OrderBy;
			this.CostsCurrencyCode = info.CostsCurrencyCode;
			this.ConsiderOnlyCurrentUserApprovals = info.ConsiderOnlyCurrentUserApprovals;
			this.LoadChildren = info.LoadChildren;
			this.ExcludeAdditionalServices = info.ExcludeAdditionalServices;
			this.ForUninstallation = info.ForUninstallation;
			this.UseCatalogFromBookingOrRecipient = info.UseCatalogFromBookingOrRecipient;
			this.PageSize = info.PageSize;
			this.PageIndex = info.PageIndex;
			this.IncludeHidded = info.IncludeHidded;
			this.LoadDeclineReasons = info.LoadDeclineReasons;
			this.LoadDecidePermissions = info.LoadDecidePermissions;
			this.LoadApprovals = info.LoadApprovals;
			this.LoadSoftwareUsage = info.LoadSoftwareUsage;
			this.CatalogRequest = info.CatalogRequest;
			this.MinimalResultSet = info.MinimalResultSet;
			this.OnlyServicesRelatedToDecider = info.OnlyServicesRelatedToDecider;
		}
	}
}
