/*
 * Converts an object for JSON writing and reports which types it can write. The generic form takes
 * typed sources.
 */
using System;

namespace Valnonex.Common.Json
{
    public interface IJsonWriterAdapter
    {
        object AdaptToJson(object source);
        bool CanWriteType(Type type);
    }

    /// <inheritdoc />
    public interface IJsonWriterAdapter<in T> : IJsonWriterAdapter where T : class
    {
        object AdaptToJson<TSource>(TSource source) where TSource : T;
    }
}
