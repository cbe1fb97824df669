using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    public class FragmentRequestListTests
    {
        [Fact]
        public void RequestSql_OfAnEmptyList_IsEmpty()
        {
            // An empty list gives empty batch text and no parameters rather than throwing.
            var sql = new FragmentRequestList(TestSchema.Instance.Manager).GetRequestSql(CreateSqlQueryParameters.Disable);

            Assert.Equal(string.Empty, sql.BatchRequestText);
            Assert.Empty(sql.QueryParameters);
        }
    }
}
