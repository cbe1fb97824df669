/*
 * Tests three search and close helpers: the full-text CONTAINS term built from user input, the
 * parameters the advanced KB search adds to a command, and the mapping of a close request onto the
 * incident close info.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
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
        /// <summary>
        /// The rows pin the rules: And and Or split the words and give each a prefix star, the
        /// single letter x and the double space yield no term, quotes and apostrophes become
        /// doubled single quotes, "R&amp;D lab" stays one phrase, Coordinated keeps the whole input
        /// as one phrase and INFLECTIONAL wraps the words in FORMSOF.
        /// </summary>
        [Theory]
        [InlineData("printer  x toner", SearchCriteriaCondition.And, "\"printer*\" AND \"toner*\"")]
        [InlineData("printer toner", SearchCriteriaCondition.Or, "\"printer*\" OR \"toner*\"")]
        [InlineData("printer toner", SearchCriteriaCondition.Coordinated, "\"printer toner*\"")]
        [InlineData("it's \"down\"", SearchCriteriaCondition.And, "\"it''s*\" AND \"''down''*\"")]
        [InlineData("R&D lab", SearchCriteriaCondition.Or, "\"R&D lab*\"")]
        [InlineData("net mail", SearchCriteriaCondition.InFLECTIONAL, "FORMSOF(INFLECTIONAL, \"net\", \"mail\")")]
        public void Fulltext_search_term_is_built_and_quoted(string criteria, SearchCriteriaCondition condition, string expected)
        {
            Assert.Equal(expected, SearchHelper.GenerateFulltextContainsSearchCommandString(criteria, condition));
        }

        [Fact]
        public void Advanced_kb_search_sends_keywords_subject_and_category_trimmed()
        {
            var criteria = new KBSearchAdvanced { Keywords = "  printer toner ", Subject = "Paper jam\t", Category = "   " };
            var cmd = new SqlCommand();
            // AddCommonParameters is a non-public instance method, so it is reached through
            // reflection with the criteria and the command as arguments.
            typeof(KBSearchService).GetMethod("AddCommonParameters", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new KBSearchService(), new object[] { criteria, cmd });

            // Leading and trailing whitespace, tabs included, is trimmed, and a value left empty
            // goes in as DBNull.
            Assert.Equal("printer toner", cmd.Parameters["@Keywords"].Value);
            Assert.Equal("Paper jam", cmd.Parameters["@Subject"].Value);
            Assert.Equal(DBNull.Value, cmd.Parameters["@Category"].Value);
        }

        [Fact]
        public void Close_request_maps_onto_the_incident_close_info()
        {
            // Registers the CloseTicketProfile mapping the Map call below relies on; Reason lands
            // in ClosingReason and CategoryId in TicketCategory.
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
