/*
 * Checks the journal entry contracts by round trips. A parameter collection with one parameter of
 * each kind is written to XML and read back, and a whole entry goes through Newtonsoft JSON with
 * its parameters still typed. Other tests fix how unreadable XML, clashing names and portal
 * visibility are handled.
 */
using System;
using Newtonsoft.Json;
using Valnonex.Contracts.Platform.Journal;
using Xunit;

namespace Valnonex.Contracts.Platform.Tests
{
    public class JournalTests
    {
        /// <summary>
        /// Builds six parameters, one of each kind, so both round-trip tests can expect a count of
        /// 6 and look each one up by name.
        /// </summary>
        private static JournalEntryParameterCollection Sample()
        {
            var parameters = new JournalEntryParameterCollection();
            parameters.AddStringParameter("Text", "hello");
            parameters.AddCurrencyParameter("Price", 12.5m);
            // The empty format string given here comes back as a null Format after the XML round
            // trip, so an empty format is not kept.
            parameters.AddDateTimeParameter("Date", new DateTime(2020, 1, 2), "");
            parameters.Add(new JournalEntryDataObjectParameter("Object", "SPSUserClassBase", Guid.Parse("11111111-2222-3333-4444-555555555555")));
            parameters.Add(new JournalEntryAttachmentParameter("File", Guid.Parse("66666666-2222-3333-4444-555555555555")));
            parameters.Add(new JournalEntryPickupValueParameter("State", "SPSPickupState", 3));
            return parameters;
        }

        [Fact]
        public void ParametersRoundTripThroughXml()
        {
            var copy = JournalEntryParameterCollection.Deserialize(Sample().Serialize());

            Assert.Equal(6, copy.Count);
            // Looked up as "text" although it was added as "Text", so a lookup by name ignores
            // case.
            Assert.Equal("hello", ((JournalEntryParameter)copy.GetParameterByName("text")).Value);
            var price = (JournalEntryParameter)copy.GetParameterByName("Price");
            Assert.True(price.IsCurrency);
            Assert.Equal(12.5m, price.Value);
            Assert.Null(((JournalEntryParameter)copy.GetParameterByName("Date")).Format);
            Assert.Equal("SPSUserClassBase", ((JournalEntryDataObjectParameter)copy.GetParameterByName("Object")).DataDefinitionName);
            // The single attachment id passed to the constructor comes back as exactly one entry
            // in FileIds.
            Assert.Single(((JournalEntryAttachmentParameter)copy.GetParameterByName("File")).FileIds);
            Assert.Equal(3, ((JournalEntryPickupValueParameter)copy.GetParameterByName("State")).PickupValue);
        }

        /// <summary>
        /// Null, empty, cut-off XML and a document with a DTD entity declaration all make
        /// Deserialize return null instead of throwing.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("<parameters><broken>")]
        [InlineData("<!DOCTYPE parameters [<!ENTITY x \"y\">]><parameters/>")]
        public void DeserializeReturnsNullForUnreadableXml(string xml)
        {
            Assert.Null(JournalEntryParameterCollection.Deserialize(xml));
        }

        [Fact]
        public void DuplicateNamesAreRejectedIgnoringCase()
        {
            var parameters = new JournalEntryParameterCollection();
            parameters.AddIntParameter("Count", 1);

            // A name that differs only in case counts as a duplicate, and the message quotes the
            // spelling of the rejected name.
            var error = Assert.Throws<ArgumentException>(() => parameters.AddBooleanParameter("COUNT", true));
            Assert.Equal("Parameter with name 'COUNT' has been already added to the collection", error.Message);
            // A name that was never added gives null, not an exception.
            Assert.Null(parameters.GetParameterByName("Other"));
        }

        [Fact]
        public void EntryRoundTripsThroughJsonWithTypedParameters()
        {
            var entry = new JournalEntry(Guid.NewGuid(), Guid.NewGuid(), 603) { Comments = "note" };
            entry.Parameters = Sample();

            // After the JSON round trip each parameter is still its concrete subclass, as the
            // IsType check on the pickup value shows.
            var copy = JsonConvert.DeserializeObject<JournalEntry>(JsonConvert.SerializeObject(entry));

            Assert.Equal(entry.ObjectId, copy.ObjectId);
            Assert.Equal(603, copy.EntryType);
            // Publish is never set on the original entry, yet the copy reads true.
            Assert.True(copy.Publish);
            Assert.Equal(6, copy.Parameters.Count);
            Assert.IsType<JournalEntryPickupValueParameter>(copy.Parameters.GetParameterByName("State"));
            Assert.Equal("hello", ((JournalEntryParameter)copy.Parameters.GetParameterByName("Text")).Value);
        }

        /// <summary>
        /// An unset VisibleInPortalInternal takes the adjusted value (null, true gives true). A
        /// value already chosen wins over the adjustment (false, true gives false; true, false
        /// gives true).
        /// </summary>
        [Theory]
        [InlineData(null, true, true)]
        [InlineData(false, true, false)]
        [InlineData(true, false, true)]
        public void AdjustVisibilityOnlySetsAnUnchosenValue(bool? chosen, bool adjusted, bool expected)
        {
            var entry = new JournalEntry(Guid.Empty, Guid.Empty, 1) { VisibleInPortalInternal = chosen };
            entry.AdjustVisibilityInPortal(adjusted);
            Assert.Equal(expected, entry.VisibleInPortal);
        }
    }
}
