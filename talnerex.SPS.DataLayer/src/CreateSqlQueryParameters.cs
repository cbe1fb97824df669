/*
 * ArchivingService passes Disable to GetRequestSql before running the returned SQL text directly.
 */
namespace talnerex.SPS.DataLayer
{
    public enum CreateSqlQueryParameters
    {
        Enable,
        Disable
    }
}
