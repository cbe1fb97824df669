/*
 * Checks the batch SQL that a fragment request list builds. An empty list gives empty text and no
 * parameters, and a column given as expression text is aliased with that text in brackets.
 */
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    public class FragmentRequestListTests
    {
        [Fact]
        public void RequestSql_OfAnEmptyList_IsEmpty()
        {
            var sql = new FragmentRequestList(TestSchema.Instance.Manager).GetRequestSql(CreateSqlQueryParameters.Disable);

            Assert.Equal(string.Empty, sql.BatchRequestText);
            Assert.Empty(sql.QueryParameters);
        }

        [Fact]
        public void RequestSql_QuotesAColumnNamedByItsText()
        {
            var list = new FragmentRequestList(TestSchema.Instance.Manager);
            list.Add(new FragmentRequestBase(TestSchema.Instance.Person, ColumnSelectOption.Minimal, "'[' + Name + ']'"));

            // Inside the alias the closing bracket is doubled, so '[' + Name + ']' becomes ['[' +
            // Name + ']]'].
            Assert.Contains(" AS ['[' + Name + ']]'] ", list.GetRequestSql(CreateSqlQueryParameters.Disable).BatchRequestText);
        }
    }
}
