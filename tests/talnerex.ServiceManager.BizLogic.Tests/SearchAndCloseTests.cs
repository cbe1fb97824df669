using System;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common.Profiles;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class SearchAndCloseTests
    {
        [Theory]
        [InlineData("printer  x toner", SearchCriteriaCondition.And, "\"printer*\" AND \"toner*\"")]
        [InlineData("printer toner", SearchCriteriaCondition.Or, "\"printer*\" OR \"toner*\"")]
        [InlineData("printer toner", SearchCriteriaCondition.Coordinated, "\"printer toner*\"")]
        [InlineData("it's \"down\"", SearchCriteriaCondition.And, "\"it''s*\" AND \"''down''*\"")]
        [InlineData("R&D lab", SearchCriteriaCondition.Or, "\"R&D lab*\"")]
        [InlineData("net mail", SearchCriteriaCondition.InFLECTIONAL, "FORMSOF(THESAURUS, \"net\", \"mail\")")]
        public void Fulltext_search_term_is_built_and_quoted(string criteria, SearchCriteriaCondition condition, string expected)
        {
            Assert.Equal(expected, SearchHelper.GenerateFulltextContainsSearchCommandString(criteria, condition));
        }

        [Fact]
        public void Close_request_maps_onto_the_incident_close_info()
        {
            AutomapperTypeAdapterRegistry.RegisterProfile(new CloseTicketProfile());
            var category = Guid.NewGuid();
            var caused = new[] { Guid.NewGuid() };
            var request = new CloseIncidentInfo
            {
                Id = Guid.NewGuid(),
                Reason = 427,
                CategoryId = category,
                Comments = "done",
                CloseRelatedIncidents = true,
                CausedByTickets = caused
            };

            var info = AutomapperTypeAdapterRegistry.Mapper.Map<IncidentCloseInfo>(request);

            Assert.Equal(request.Id, info.Id);
            Assert.Equal(427, info.ClosingReason);
            Assert.Equal(category, info.TicketCategory);
            Assert.Equal("done", info.Comments);
            Assert.True(info.CloseRelatedIncidents);
            Assert.Equal(caused, info.CausedByTickets);
        }
    }
}
