using System;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// What decides whether a service needs more input before it can be ordered: target,
    /// service form, required and excluding services, and configuration of its parts.
    /// </summary>
    public interface IServiceCommon
    {
        ServiceTargetType TargetType { get; set; }

        Guid CustomFormTypeID { get; set; }

        bool HasRequiredServices { get; set; }

        int RequiredServicesCount { get; set; }

        bool HasExcludingServices { get; set; }

        int ExcludingServicesCount { get; set; }

        bool RequireAdditionalInfoForOrdering { get; set; }

        bool RequireConfiguration { get; set; }
    }
}
