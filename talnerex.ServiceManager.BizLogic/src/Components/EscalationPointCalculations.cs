using System;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The data the escalation points of an activity are calculated from.
    /// </summary>
    public static class EscalationPointCalculations
    {
        /// <summary>
        /// SLA points from the SLA and the creation date, less the pausing periods.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Sla =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_SLA] as Guid?,
                obj[SVMConst.CLASS_SPSActivityClassBase]["CreatedDate"] as DateTime?,
                DataHelper.GetPausingPeriods(obj, false),
                SVMConst.PROP_ReactionPoint, SVMConst.PROP_SolutionPoint);

        /// <summary>
        /// OLA points recalculated from the OLA start date, less the pausing periods since then.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Recalculation =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OLA] as Guid?,
                obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OlaStartDate] as DateTime?,
                DataHelper.GetPausingPeriods(obj, true),
                SVMConst.PROP_OlaReactionPoint, SVMConst.PROP_OlaSolutionPoint);

        /// <summary>
        /// OLA points started afresh now, without pausing periods.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Reset =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OLA] as Guid?,
                DateTime.UtcNow,
                null,
                SVMConst.PROP_OlaReactionPoint, SVMConst.PROP_OlaSolutionPoint);
    }
}
