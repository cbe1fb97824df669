/*
 * Receives the select command that IConnectorBase.FillDataSet passes on. Fill and FillAsync share
 * the same paging defaults.
 */
using System.Data.Common;
using System.Threading.Tasks;

using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence
{
    public interface IMaterializer
    {
        void Prepare(ExpressionQuery query);
        void AddTableMapping(ExpressionQuery expressionQuery, int counter);

        void PrepareFill();
        void PostFill();
        void Fill(DbCommand selectCommand, int startRecord = -1, int maxRecords = 0);
        Task FillAsync(DbCommand selectCommand, int startRecord = -1, int maxRecords = 0);
    }
}
