using System;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.Common.Config
{
    /// <summary>
    /// Service desk settings read from the global configuration.
    /// </summary>
    public static class GeneralSettings
    {
        /// <summary>
        /// The configured sender of mails about objects of the given type: incidents, service
        /// requests, problems, changes and tasks have their own; every other type uses the
        /// tickets' sender.
        /// </summary>
        public static string GetDefaultEmailSenderForType(Guid typeId)
        {
            ServiceDeskConfigurationAttributes config = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
            if (typeId == SVMConst.IncidentTypeId)
                return config.DefaultSenderIncidents;
            if (typeId == SVMConst.ServiceRequestTypeId)
                return config.DefaultSenderServiceRequests;
            if (typeId == SVMConst.ProblemTypeId)
                return config.DefaultSenderProblems;
            if (typeId == SVMConst.ChangeRequestTypeId)
                return config.DefaultSenderChanges;
            if (typeId == SVMConst.TaskTypeId)
                return config.DefaultSenderTasks;
            return config.DefaultSenderTickets;
        }

        /// <summary>
        /// The configured responsible role of new tasks.
        /// </summary>
        public static Guid DefaultTaskResponsibleRole => GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultResponsibleRoleTasks;
    }
}
