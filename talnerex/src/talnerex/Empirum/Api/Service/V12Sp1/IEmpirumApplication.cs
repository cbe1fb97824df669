/*
 * Declares a software-not-found fault message plus enums for job status, job action, distribution
 * command and job parameter names. Most members have explicit numbers, so reordering members keeps
 * their values but renumbering them changes them.
 */
namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public static class Constants
    {
        public const string SoftwareNotFoundFaultMessage = "Software(-class) doesn't exist";
    }
}

namespace talnerex.Empirum.Api
{
    /// <summary>
    /// Unknown is 7 rather than 0, so default(JobStatus), which is 0, matches no named member.
    /// </summary>
    public enum JobStatus
    {
        Unknown = 7,
        New = 1,
        Running = 4,
        Successful = 5,
        Failed = 6,
    }

    public enum JobAction
    {
        Unknown = 0,
        CreateConfigGroup = 6,
        AssignComputerToConfigGroup = 7,
        UnassignComputerFromConfigGroup = 8,
        AssignSoftwareToConfigGroup = 9,
        ActivateConfigGroup = 11,
        AssignAccountToConfigGroup = 12,
        UnassignAccountFromConfigGroup = 13,
        ProvisionToClient = 14,
        ProvisionToUser = 15,
        RepairSoftware = 16
    }

    public enum DistributionCommand
    {
        None = 0,
        InstallAndUpdate = 3,
        Uninstall = 8,
        Repair = 16,
    };

    /// <summary>
    /// No explicit values here, so members number 0 to 13 by position; inserting one shifts every
    /// later value.
    /// </summary>
    public enum JobParameter
    {
        ClientID,
        ClientName,
        Domain,
        SoftwareID,
        PackageName,
        GroupID,
        GroupName,
        GroupPath,
        SchedulerString,
        ParentID,
        DistributionCommand,
        Workgroup,
        UserID,
        LoginName,
    }
}
