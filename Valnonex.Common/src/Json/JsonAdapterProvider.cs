/*
 * Keeps JSON reader adapters and writer adapters in two separate dictionaries, each keyed by a
 * source type. Registering rejects a second adapter for a type already in that dictionary.
 * Unregistering removes whatever is stored for the type. The generic lookups match only the exact
 * type. The lookups that take a Type walk up the base-class chain and return the first registered
 * adapter that accepts the type. A lookup that finds nothing returns null rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Common.Json
{
    public class JsonAdapterProvider : IJsonAdapterProvider
    {
        private readonly Dictionary<Type, IJsonReaderAdapter> _readerAdapters = new Dictionary<Type, IJsonReaderAdapter>();
        private readonly Dictionary<Type, IJsonWriterAdapter> _writerAdapters = new Dictionary<Type, IJsonWriterAdapter>();

        public void Register<TSource>(IJsonAdapter<TSource> adapter) where TSource : class
        {
            // The reader is registered before the writer, so a duplicate writer throws after the
            // reader entry has already been added.
            Register((IJsonReaderAdapter<TSource>)adapter);
            Register((IJsonWriterAdapter<TSource>)adapter);

        }

        public void Register<TSource>(IJsonReaderAdapter<TSource> adapter) where TSource : class
        {
            // A duplicate type throws ApplicationException rather than replacing the adapter
            // already stored.
            if (_readerAdapters.ContainsKey(typeof(TSource)))
            {
                throw new ApplicationException(string.Format("Json Adapter for the type '{0}' already has been registered", typeof(TSource)));
            }

            _readerAdapters.Add(typeof(TSource), adapter);

        }

        public void Register<TSource>(IJsonWriterAdapter<TSource> adapter) where TSource : class
        {
            if (_writerAdapters.ContainsKey(typeof(TSource)))
            {
                throw new ApplicationException(string.Format("Json Adapter for the type '{0}' already has been registered", typeof(TSource)));
            }

            _writerAdapters.Add(typeof(TSource), adapter);
        }

        public void UnRegister<TSource>(IJsonAdapter<TSource> adapter) where TSource : class
        {
            // Removes both roles for TSource, matching the combined Register above.
            UnRegister((IJsonReaderAdapter<TSource>)adapter);
            UnRegister((IJsonWriterAdapter<TSource>)adapter);
        }

        /// <summary>
        /// Removal is by type only: the adapter argument is never compared, so any reader
        /// registered for TSource is removed.
        /// </summary>
        public void UnRegister<TSource>(IJsonReaderAdapter<TSource> adapter) where TSource : class
        {
            if (_readerAdapters.ContainsKey(typeof(TSource)))
            {
                _readerAdapters.Remove(typeof(TSource));
            }
        }

        /// <summary>
        /// As with readers, the passed adapter is ignored and only typeof(TSource) decides what is
        /// removed.
        /// </summary>
        public void UnRegister<TSource>(IJsonWriterAdapter<TSource> adapter) where TSource : class
        {
            if (_writerAdapters.ContainsKey(typeof(TSource)))
            {
                _writerAdapters.Remove(typeof(TSource));
            }
        }

        public IJsonReaderAdapter<TSource> GetReaderAdapter<TSource>() where TSource : class
        {
            Type t = typeof(TSource);
            // Exact-type match only, with no base types searched. The cast holds because entries
            // are only added under typeof(TSource) as an IJsonReaderAdapter<TSource>.
            if (_readerAdapters.ContainsKey(t))
            {
                return (IJsonReaderAdapter<TSource>)_readerAdapters[t];
            }

            // Null means no adapter; NewtonSoftJsonSerializer then falls back to plain
            // JsonConvert.
            return null;
        }

        public IJsonWriterAdapter<TSource> GetWriterAdapter<TSource>() where TSource : class
        {
            Type t = typeof(TSource);
            if (_writerAdapters.ContainsKey(t))
            {
                return (IJsonWriterAdapter<TSource>)_writerAdapters[t];
            }

            return null;
        }

        public IJsonReaderAdapter GetReaderAdapter(Type sourceType)
        {
            // Walks from the given type up through BaseType until null, and interfaces are never
            // visited. CanReadType receives the current ancestor, not the type originally
            // requested. For example, with Derived : Base and only Base registered, the Derived
            // step finds nothing, and the Base step returns Base's adapter if CanReadType(Base) is
            // true.
            for (; sourceType != null; sourceType = sourceType.BaseType)
            {
                if (_readerAdapters.ContainsKey(sourceType))
                {
                    IJsonReaderAdapter adapter = _readerAdapters[sourceType];
                    if (adapter.CanReadType(sourceType))
                        return adapter;
                }
            }

            return null;
        }

        /// <summary>
        /// Same base-type walk as GetReaderAdapter(Type), gated by CanWriteType on the current
        /// ancestor.
        /// </summary>
        public IJsonWriterAdapter GetWriterAdapter(Type sourceType)
        {
            for (; sourceType != null; sourceType = sourceType.BaseType)
            {
                if (_writerAdapters.ContainsKey(sourceType))
                {
                    IJsonWriterAdapter adapter = _writerAdapters[sourceType];
                    if (adapter.CanWriteType(sourceType))
                        return adapter;
                }
            }

            return null;
        }
    }
}
