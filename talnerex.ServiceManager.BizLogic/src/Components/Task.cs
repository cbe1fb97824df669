/*
 * Handles task close, create and update calls by handing them to ActivityTask. Each call builds an
 * ActivityTask for the given id or a new one and sets its mail notification flags from the
 * request. Close maps the request through the type adapter, Create copies fields with
 * FillTaskInfoFromTicketBaseInfo, and Update passes the request unchanged. The static constructor
 * registers CloseTicketProfile before any member of the class runs.
 */
using System;
using AutoMapper;
using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using talnerex.ServiceManager.Common.Profiles;
using SPSDataContracts = talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Common.Html;
using TicketNotificationMode = talnerex.SPS.Contracts.ServiceManager.DataContracts.ActivityNotificationMode;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class Task : ITaskService
    {
        static Task()
        {
            // Runs once, before the first instance or static member use, so the profile is
            // registered before Close calls Mapper.Map.
            AutomapperTypeAdapterRegistry.RegisterProfile(new CloseTicketProfile());
        }

        /// <summary>
        /// Closes the specified task.
        /// </summary>
        /// <param name="info">Information of close task</param>
        /// <returns>Changed ticket numbers</returns>
        public Guid[] Close(CloseTicketInfo info)
        {
            // Null info and an empty Id are rejected before any task object is built.
            if (info == null)
            {
                throw new ArgumentNullException(@"info");
            }
            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException(@"Object ID of Task is not defined");
            }
            // The mail flags are set on the task object before its Close is called.
            var oTask = new ActivityTask(info.Id)
            {
                SendMailToInitiator = info.SendMailToInitiator,
                SendMailToAttachedUsers = info.SendMailToUsers,
                SendMailToRelatedResponsibleUsersOnClose = info.SendMailToRelatedResponsibleUsers,
                InformFurtherUsers = info.InformFurtherUsers
            };

            // Maps into a pre-made TaskCloseInfo using the CloseTicketInfo to TicketCloseInfo map,
            // then hands it to the task.
            var taskCloseInfo = new SPSDataContracts.TaskCloseInfo();
            AutomapperTypeAdapterRegistry.Mapper.Map<CloseTicketInfo, SPSDataContracts.TicketCloseInfo>(info, taskCloseInfo);

            return oTask.Close(taskCloseInfo);
        }

        /// <summary>
        /// Creates a new task.
        /// </summary>
        /// <param name="info">Information of new task</param>
        /// <returns>Object ID of new task</returns>
        public Guid Create(CreateTaskInfo info)
        {
            // The task is built without an id; its ObjectId is read only after Create has run.
            var activityTaskInstance = new ActivityTask()
                {
                    SendMailToAttachedUsers = info.NotifyRelatedUsers,
                };

            var taskInfo = new SPSDataContracts.TaskInfo()
            {
                SkipSettingOwner = info.SkipSettingOwner,
            };

            FillTaskInfoFromTicketBaseInfo(taskInfo, info);

            activityTaskInstance.Create(taskInfo);

            return activityTaskInstance.ObjectId;
        }

        /// <summary>
        /// Passes the UpdateTaskInfo itself to ActivityTask.Update, with only the related-user mail
        /// flag set.
        /// </summary>
        public void Update(UpdateTaskInfo info)
        {
            var oTask = new ActivityTask(info.Id)
            {
                SendMailToAttachedUsers = info.NotifyRelatedUsers
            };

            oTask.Update(info);
        }

        /// <summary>
        /// Turns any TicketBaseInfo into task data for callers in this assembly, writing into the
        /// given object rather than returning a new one.
        /// </summary>
        internal static void FillTaskInfoFromTicketBaseInfo(SPSDataContracts.TaskInfo newTaskInfo, TicketBaseInfo baseTicketInfo)
        {
            // Copies Id only when non-empty; otherwise ObjectID keeps whatever the TaskInfo
            // already holds.
            if (baseTicketInfo.Id != Guid.Empty)
            {
                newTaskInfo.ObjectID = baseTicketInfo.Id;
            }

            newTaskInfo.Template = baseTicketInfo.Template;
            // A null Service, SLA or OLA becomes Guid.Empty, and a null Deadline becomes
            // DateTime.MinValue.
            newTaskInfo.Service = baseTicketInfo.Service ?? default(Guid);
            newTaskInfo.TicketNumber = baseTicketInfo.TicketNumber;
            newTaskInfo.State = baseTicketInfo.State;
            newTaskInfo.Priority = baseTicketInfo.Priority;
            newTaskInfo.Urgency = baseTicketInfo.Urgency;
            newTaskInfo.Impact = baseTicketInfo.Impact;
            newTaskInfo.Creator = baseTicketInfo.Creator;
            newTaskInfo.Category = baseTicketInfo.Category;
            newTaskInfo.ResponsibleRole = baseTicketInfo.ResponsibleRole;
            newTaskInfo.ResponsibleUser = baseTicketInfo.ResponsibleUser;
            newTaskInfo.SLA = baseTicketInfo.SLA ?? default(Guid);
            newTaskInfo.OLA = baseTicketInfo.OLA ?? default(Guid);
            newTaskInfo.Deadline = baseTicketInfo.Deadline ?? default(DateTime);
            newTaskInfo.RelatedUsers = baseTicketInfo.RelatedUsers;
            newTaskInfo.ConfigurationItems = baseTicketInfo.ConfigurationItems;
            newTaskInfo.SimpleServiceForms = baseTicketInfo.SimpleServiceForms;
            newTaskInfo.RelatedAssets = baseTicketInfo.RelatedAssets;
            newTaskInfo.RelatedTasks = baseTicketInfo.RelatedTasks;
            newTaskInfo.User = baseTicketInfo.User;
            newTaskInfo.NotifyResponsible = baseTicketInfo.NotifyResponsible;

            // NotificationMode None keeps the value already in newTaskInfo instead of overwriting
            // it.
            if (baseTicketInfo.NotificationMode != TicketNotificationMode.None)
            {
                newTaskInfo.NotificationMode = baseTicketInfo.NotificationMode;
            }

            newTaskInfo.Subject = baseTicketInfo.Subject;
            newTaskInfo.TaskType = baseTicketInfo.TaskType;

            #region Description

            // Stores both forms. HTML input is kept and its plain text derived; plain input is
            // kept and HTML derived. Null or empty input leaves both fields untouched.
            if (!string.IsNullOrEmpty(baseTicketInfo.Description))
            {
                if (HtmlConverter.IsHtml(baseTicketInfo.Description))
                {
                    newTaskInfo.DescriptionHTML = baseTicketInfo.Description;
                    newTaskInfo.Description = HtmlConverter.ConvertHtmlToPlainText(baseTicketInfo.Description);
                }
                else
                {
                    newTaskInfo.DescriptionHTML = HtmlConverter.ConvertPlainTextToHtml(baseTicketInfo.Description);
                    newTaskInfo.Description = baseTicketInfo.Description;
                }
            }

            #endregion //Description

            #region Solution

            // Applies the description rule to the solution text.
            if (!string.IsNullOrEmpty(baseTicketInfo.Solution))
            {
                if (HtmlConverter.IsHtml(baseTicketInfo.Solution))
                {
                    newTaskInfo.SolutionHTML = baseTicketInfo.Solution;
                    newTaskInfo.Solution = HtmlConverter.ConvertHtmlToPlainText(baseTicketInfo.Solution);
                }
                else
                {
                    newTaskInfo.SolutionHTML = HtmlConverter.ConvertPlainTextToHtml(baseTicketInfo.Solution);
                    newTaskInfo.Solution = baseTicketInfo.Solution;
                }
            }

            #endregion //Solution

            // The remaining flags and bookings are assigned as given, including null.
            newTaskInfo.NewInformationReceived = baseTicketInfo.NewInformationReceived;
            newTaskInfo.RecalculateResponsibleRole = baseTicketInfo.RecalculateResponsibleRole;
            newTaskInfo.QueueProfile = baseTicketInfo.QueueProfile;

            newTaskInfo.Bookings = baseTicketInfo.Bookings;
        }
    }
}
