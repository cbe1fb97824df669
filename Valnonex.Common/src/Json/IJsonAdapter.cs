namespace Valnonex.Common.Json
{
    /// <summary>
    /// Reads and writes JSON for T; registered in both adapter tables.
    /// </summary>
    public interface IJsonAdapter<in T> : IJsonReaderAdapter<T>, IJsonWriterAdapter<T> where T : class
    {
    }
}
