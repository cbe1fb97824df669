/*
 * Declares time-tracking operations keyed by Guid: listing records for a user, personally or as a
 * manager, and reading or updating one record.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Valnonex.Contracts.ServiceManagement.DataContracts.TimeTracking;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
    public interface ITimeTrackingService
    {
        IEnumerable<PersonalTimeTrackingRecord> CollectTimeReportedByUser(Guid userId);

        IEnumerable<ManagerTimeTrackingRecord> CollectTimeReportedByTeamWhereManagerIsUser(Guid userId);

        /// <summary>
        /// Taking the base record type lets either derived record kind be passed; the bool reports
        /// the outcome.
        /// </summary>
        bool UpdateTimeTrackingRecord(Guid recordId, TimeTrackingRecordBase record);

        TimeTrackingRecordBase RecordDetails(Guid recordId);
    }
}
