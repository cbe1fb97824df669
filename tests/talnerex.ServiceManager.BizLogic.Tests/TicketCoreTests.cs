/*
 * Covers the ticket core helpers: priority from impact and urgency, activity type ids mapped to
 * business objects, ticket types and service level types, copying ticket base data into a task,
 * the services the dependency registrator makes resolvable, the empty-HTML check, and the where
 * expressions that limit KB articles and quick calls.
 */
using System;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.BizLogic.Properties;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common;
using Valnonex.Hosting.Contracts;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Xunit;
using TaskInfo = talnerex.SPS.Contracts.ServiceManager.DataContracts.TaskInfo;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class TicketCoreTests
    {
        /// <summary>
        /// Pinned cases: impact 3 with urgency 1 gives 2, impact 4 gives 3, and with impact -1 the
        /// result equals the urgency, both for 2 and for -1.
        /// </summary>
        [Theory]
        [InlineData(3, 1, 2)]
        [InlineData(4, 1, 3)]
        [InlineData(-1, 2, 2)]
        [InlineData(-1, -1, -1)]
        public void Priority_is_worked_out_from_impact_and_urgency(int impact, int urgency, int expected)
        {
            Assert.Equal(expected, ActivityCommon.GetPriorityFromImpactAndUrgency(impact, urgency));
        }

        [Fact]
        public void Activity_types_give_their_business_objects()
        {
            var id = Guid.NewGuid();

            // GetTypedActivity takes a type id and an object id here, and an ObjectDescriptor for
            // the task below, whose ObjectId is checked to come through unchanged.
            Assert.IsType<ActivityIncident>(ActivityFactory.GetTypedActivity(SVMConst.IncidentTypeId, id));
            Assert.IsType<ActivityServiceRequest>(ActivityFactory.GetTypedActivity(SVMConst.ServiceRequestTypeId, id));
            Assert.IsType<ActivityProblem>(ActivityFactory.GetTypedActivity(SVMConst.ProblemTypeId, id));
            Assert.IsType<ActivityChangeRequest>(ActivityFactory.GetTypedActivity(SVMConst.ChangeRequestTypeId, id));
            var task = ActivityFactory.GetTypedActivity(new ObjectDescriptor(id, SVMConst.TaskTypeId));
            Assert.IsType<ActivityTask>(task);
            Assert.Equal(id, task.ObjectId);
        }

        [Theory]
        [InlineData("incident", TicketType.Incident, (int)ServiceLevelTicketsType.Incident)]
        [InlineData("problem", TicketType.Problem, (int)ServiceLevelTicketsType.Problem)]
        [InlineData("change", TicketType.ChangeRequest, (int)ServiceLevelTicketsType.ChangeRequest)]
        [InlineData("task", TicketType.Task, (int)ServiceLevelTicketsType.None)]
        public void Activity_type_gives_ticket_and_service_level_type(string type, TicketType ticketType, int serviceLevelType)
        {
            // The cases pass a word rather than a type id because attribute arguments must be
            // compile-time constants and a Guid cannot be one.
            Guid typeId = type == "incident" ? SVMConst.IncidentTypeId
                : type == "problem" ? SVMConst.ProblemTypeId
                : type == "change" ? SVMConst.ChangeRequestTypeId
                : SVMConst.TaskTypeId;

            Assert.Equal(ticketType, ActivityCommon.GetTicketTypeFromTypeId(typeId));
            // A task maps to TicketType.Task but to ServiceLevelTicketsType.None, so it has no
            // service level ticket type.
            Assert.Equal(serviceLevelType, ServiceLevelAgreement.GetServiceLevelTicketTypeByTypeId(typeId));
        }

        [Fact]
        public void Ticket_base_info_is_taken_over_with_ola_and_bookings()
        {
            var ola = Guid.NewGuid();
            var bookings = new[] { Guid.NewGuid() };
            var baseInfo = new TicketBaseInfo { OLA = ola, Bookings = bookings, Description = "<p>Printer <b>down</b></p>" };
            var info = new TaskInfo();

            // The copy keeps OLA and Bookings as given, stores the HTML unchanged in
            // DescriptionHTML and puts a text without tags in Description.
            Task.FillTaskInfoFromTicketBaseInfo(info, baseInfo);

            Assert.Equal(ola, info.OLA);
            Assert.Equal(bookings, info.Bookings);
            Assert.Equal("<p>Printer <b>down</b></p>", info.DescriptionHTML);
            Assert.DoesNotContain("<", info.Description);
        }

        [Fact]
        public void Registrator_registers_the_services_callers_resolve()
        {
            // Registers into the shared ContainerFactory container, so the resolver calls below
            // see what Register added.
            new DependencyRegistrator().Register(ContainerFactory.Container, ContainerFactory.Resolver);

            // Each assert checks the concrete type the resolver returns for a contract, which is
            // what callers resolving that contract receive.
            Assert.IsType<CommonActivityService>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.ICommonActivityService>());
            Assert.IsType<KBArticleService>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.IKBArticleService>());
            Assert.IsType<TaskService>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.ITaskService>());
            Assert.IsType<talnerex.SPS.Contracts.AssetManager.MobileServiceStandIn>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.AssetManager.IMobileService>());
            Assert.IsType<Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(ContainerFactory.Resolver.Get<Valnonex.ServiceRepository.Contracts.Components.IWorkflowBookmark>());
            Assert.IsType<Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(ContainerFactory.Resolver.Get<Valnonex.ServiceRepository.Contracts.ServiceContracts.IWorkflowInstanceService>());
            Assert.IsType<Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(ContainerFactory.Resolver.Get<Valnonex.ServiceRepository.Contracts.Components.Monitoring.IProcessTrackingManager>());
            Assert.IsType<talnerex.SPS.Contracts.MasterData.DataContracts.AccountServiceStandIn>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.MasterData.DataContracts.IAccountService>());
            Assert.IsType<Valnonex.ServiceManager.BizLogic.Services.ActivityService>(ContainerFactory.Resolver.Get<Valnonex.Contracts.ServiceManagement.ServiceContracts.IActivityService>());
        }

        /// <summary>
        /// Null counts as empty, and so does markup whose only content is a non-breaking space, a
        /// space and a line break; text inside tags does not.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("<p>&nbsp; <br/></p>", true)]
        [InlineData("<p>Printer <b>down</b></p>", false)]
        public void Html_without_text_counts_as_empty(string html, bool empty)
        {
            Assert.Equal(empty, ActivityCommon.IsEmptyHtml(html));
        }

        [Fact]
        public void Kb_articles_are_limited_to_visible_unexpired_ones_and_the_audience_unless_skipped()
        {
            var user = Guid.NewGuid();

            // The first call applies the audience, the second passes true to skip it.
            string withAudience = KBArticleHelper.GetKBArticleBasicWhereExpression(user);
            string withoutAudience = KBArticleHelper.GetKBArticleBasicWhereExpression(user, true);

            // The skipped variant starts with the visibility and state conditions and holds no
            // user id, while the default one compares AuthorizedUsers.ID with the quoted user id.
            Assert.StartsWith("VisibleInSSP = 1 AND T(SPSCommonClassBase).State <> 204", withoutAudience);
            Assert.DoesNotContain(user.ToString(), withoutAudience);
            Assert.Contains($"AuthorizedUsers.ID = '{user}'", withAudience);
            // An empty user id yields "1 = 1", a condition true for every row, so no audience
            // filter applies.
            Assert.Equal("1 = 1", ActivityHelper.GetUserQuickCallsAudienceWhereExpression(Guid.Empty));
        }
    }
}
