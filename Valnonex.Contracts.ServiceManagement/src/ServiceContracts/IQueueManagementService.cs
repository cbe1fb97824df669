/*
 * Declares queue management calls, grouped by the file's own comments into profile, state and
 * ownership handling and statistics. Both statistics methods take a period length in days.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using DataContracts.EQM;

	public interface IQueueManagementService
	{
		// Queues
		void CreateEqmProfile(QueueProfile profile);
		void ToggleState();
		EQMInfo GetInfo();
		QueueOwnership GetOwnership(IEnumerable<Guid> queueObjectIDs);
		void SetOwnership(QueueOwnership ownership);
		void UpdateQueueProfile(ActivityQueueInfo info);

		// Stats
		EQMActivityStats ManagementQueuesStatsForPeriod(int days);
		EQMActivityStats PersonalQueuesStatsForPeriod(int days);
	}
}
