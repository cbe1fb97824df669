/*
 * Declares rating calls. One Rate overload takes a RatingInfo and the other takes entity type, id,
 * rate and comments; both return a RatingSummaryInfo.
 */
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	public interface IRatingService
	{
		RatingSummaryInfo Rate(RatingInfo ratingInfo);
		RatingSummaryInfo Rate(string entityType, Guid entityId, int rate, string comments);
		void SetRatingAbandoned(Guid objectId);
		bool IsRated(Guid objectId);
	}
}
