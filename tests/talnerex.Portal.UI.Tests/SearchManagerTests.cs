/*
 * Checks the class name SearchManager.GetClassName returns for each ContactType; the cast value 7
 * gives an empty string.
 */
using talnerex.Portal.UI.Utility;
using Valnonex.Contracts.Platform.Data.AddressBook;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class SearchManagerTests
    {
        [Theory]
        [InlineData(ContactType.Person, "SPSUserClassBase")]
        [InlineData(ContactType.BusinessContact, "SPSContactClassBase")]
        [InlineData(ContactType.BusinessPartner, "SPSSupplierClassBase")]
        [InlineData((ContactType)7, "")]
        public void GetClassName_GivesTheClassSearchedForAContactType(ContactType type, string expected)
        {
            Assert.Equal(expected, SearchManager.GetClassName(type));
        }
    }
}
