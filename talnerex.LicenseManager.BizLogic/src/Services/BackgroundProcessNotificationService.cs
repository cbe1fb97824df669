/*
 * Forwards a background process's notification lifecycle to an IWebApiClient resolved from
 * ServiceLocator on each call. StartNotifications registers a named process with its first status
 * and the allowed roles, and returns a Guid for it. UpdateStatus and DeleteNotifications take that
 * Guid, so they are called after a start. Both skip the remote call when the id is Guid.Empty.
 */
using Valnonex.Hosting.Contracts.DependencyResolver;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace talnerex.LicenseManager.BizLogic.Services
{
    [ExcludeFromCodeCoverage]
    public static class BackgroundProcessNotificationService
    {
        /// <summary>
        /// Sent unchanged as the allowedRoles argument of every start call.
        /// </summary>
        private static readonly List<Guid> AllowedRolesToSeeNotifications = new List<Guid>
        {
            new Guid("B64A486A-C3B8-4BC1-BAF4-FB938084D539"), //Administrators
            new Guid("B98CA363-AE4E-41F5-92D6-8F240C4233E4") //LicenseManager Administrators
        };

        public static Guid StartNotifications(string name, string startStatus)
        {
            var http = ServiceLocator.Current.GetInstance<IWebApiClient>();

            return http.Run<Guid>(new Guid("6f9cd338-9e04-c7ff-706c-08dd0eb1eaa3"), new[] { new Argument("name", name), new Argument("startStatus", startStatus), new Argument("allowedRoles", AllowedRolesToSeeNotifications) });
        }

        public static void UpdateStatus(Guid processId, string status, int progressPercentage)
        {
            if (processId == Guid.Empty)
            {
                return;
            }

            // Status and percentage travel together in one object, and progressPercentage is
            // forwarded without any range check.
            var backgroundNotificationStatus = new BackgroundNotificationStatus
            {
                ProcessId = processId,
                Status = status,
                ProgressPercentage = progressPercentage
            };

            var http = ServiceLocator.Current.GetInstance<IWebApiClient>();

            http.Run(new Guid("1b94e350-1269-cd98-2c68-08de28ff79e3"), new[] { new Argument("backgroundNotificationStatus", backgroundNotificationStatus) });
        }

        public static void DeleteNotifications(Guid processId)
        {
            if (processId == Guid.Empty)
            {
                return;
            }

            var http = ServiceLocator.Current.GetInstance<IWebApiClient>();

            http.Run(new Guid("20701e19-f7a3-c8f1-87ee-08dd0eb1eada"), new[] { new Argument("processId", processId) });
        }
    }
}
