/*
 * Wraps a data reader result as the class-reader result, sharing the same result table rather than
 * copying rows.
 */
namespace talnerex.SPS.DataLayer.DataReader
{
    public class ClassReaderResult : DataReaderResult
    {
        internal ClassReaderResult(DataReaderResult dataReaderResult)
            : base( dataReaderResult.ResultTable )
        {
        }
    }
}
