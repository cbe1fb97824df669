/*
 * Checks the DataRow extension GetRowValue and the DataHelper helpers for SQL text. Numeric
 * columns convert to enums and Guid text parses. DBNull gives the type's default or an empty
 * string. Quotes are doubled, and Guid lists become quoted IN lists.
 */
using System;
using System.Data;
using talnerex.Portal.Client.Common;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class PortalClientTests
    {
        /// <summary>
        /// A one-row table whose only column, Value, is typed after the stored value; DBNull gets
        /// an object column.
        /// </summary>
        private static DataRow Row(object value)
        {
            var table = new DataTable();
            table.Columns.Add("Value", value == DBNull.Value ? typeof(object) : value.GetType());
            return table.Rows.Add(value);
        }

        [Theory]
        [InlineData(2, PaymentMethod.OneTime)]
        [InlineData((short)3, PaymentMethod.Recurring)]
        public void GetRowValue_ReadsEnumsStoredAsNumbers(object stored, PaymentMethod expected)
        {
            Assert.Equal(expected, Row(stored).GetRowValue<PaymentMethod>("Value"));
        }

        [Fact]
        public void GetRowValue_ReadsGuidTextAndGivesDefaultsForDbNull()
        {
            var id = Guid.NewGuid();
            Assert.Equal(id, Row(id.ToString()).GetRowValue<Guid>("Value"));
            Assert.Equal(Guid.Empty, Row(DBNull.Value).GetRowValue<Guid>("Value"));
            Assert.Equal(0, Row(DBNull.Value).GetRowValue<int>("Value"));
            Assert.Equal(string.Empty, Row(DBNull.Value).GetRowValue("Value"));
        }

        [Theory]
        [InlineData("O'Hara", "O''Hara")]
        [InlineData("plain", "plain")]
        public void GetSqlSafeString_DoublesQuotesForAsqlLiterals(string text, string expected)
        {
            Assert.Equal(expected, DataHelper.GetSqlSafeString(text));
        }

        [Fact]
        public void GetInSubquery_ListsQuotedIdsAndMatchesNothingWhenEmpty()
        {
            var a = Guid.NewGuid();
            var b = Guid.NewGuid();
            Assert.Equal("'" + a + "','" + b + "'", DataHelper.GetInSubquery(new[] { a, b }));
            // An empty id list becomes the quoted empty Guid, so an IN clause built from it
            // matches nothing instead of being empty.
            Assert.Equal("'" + Guid.Empty + "'", DataHelper.GetInSubquery(new Guid[0]));
        }
    }
}
