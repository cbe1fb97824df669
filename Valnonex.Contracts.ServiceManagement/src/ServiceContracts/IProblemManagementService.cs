/*
 * Declares problem ticket calls to close, merge and flag as known error, and to test whether given
 * ids are already merged.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	public interface IProblemManagementService
	{
		void Close(CloseProblemInfo info);
		void Merge(MergeProblemsInfo mergeInfo);
		bool IsAlreadyMerged(Guid[] ids);
		void FlagAsKnownError(FlagProblemsInfo flagInfo);
	}
}
