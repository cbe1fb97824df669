/*
 * Keeps a registry of per-type JSON adapters. A full adapter, a reader or a writer can each be
 * registered and unregistered for a source type. Lookups come in generic form, returning typed
 * adapters, or by runtime Type, returning the non-generic reader and writer interfaces.
 */
using System;

namespace Valnonex.Common.Json
{
    public interface IJsonAdapterProvider
    {
        void Register<TSource>(IJsonAdapter<TSource> adapter) where TSource : class;
        void Register<TSource>(IJsonReaderAdapter<TSource> adapter) where TSource : class;
        void Register<TSource>(IJsonWriterAdapter<TSource> adapter) where TSource : class;
        void UnRegister<TSource>(IJsonAdapter<TSource> adapter) where TSource : class;
        void UnRegister<TSource>(IJsonReaderAdapter<TSource> adapter) where TSource : class;
        void UnRegister<TSource>(IJsonWriterAdapter<TSource> adapter) where TSource : class;
        IJsonReaderAdapter<TSource> GetReaderAdapter<TSource>() where TSource : class;
        IJsonWriterAdapter<TSource> GetWriterAdapter<TSource>() where TSource : class;
        IJsonReaderAdapter GetReaderAdapter(Type sourceType);
        IJsonWriterAdapter GetWriterAdapter(Type sourceType);
    }
}
