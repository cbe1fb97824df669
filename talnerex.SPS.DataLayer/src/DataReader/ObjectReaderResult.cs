/*
 * Wraps a data reader result as the object-reader result, sharing the same result table rather
 * than copying rows.
 */
namespace talnerex.SPS.DataLayer.DataReader
{
    public class ObjectReaderResult : DataReaderResult
    {
        internal ObjectReaderResult(DataReaderResult dataReaderResult)
            : base( dataReaderResult.ResultTable )
        {
        }
    }
}
