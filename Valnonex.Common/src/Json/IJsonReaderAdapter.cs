/*
 * Adapts data read from JSON into objects, where fromJsonFactory maps a requested Type to a
 * dynamic value. The generic form adds typed reading and mapping onto a given source instance.
 */
using System;

namespace Valnonex.Common.Json
{
    public interface IJsonReaderAdapter
    {
        object AdaptFromJson(Func<Type, dynamic> fromJsonFactory);
        bool CanReadType(Type type);
    }

    /// <inheritdoc />
    public interface IJsonReaderAdapter<in T> : IJsonReaderAdapter where T : class
    {
        TSource AdaptFromJson<TSource>(Func<Type, dynamic> fromJsonFactory) where TSource : T;
        TSource MapFromJson<TSource>(Func<Type, dynamic> fromJsonFactory, TSource source) where TSource : T;
    }
}
