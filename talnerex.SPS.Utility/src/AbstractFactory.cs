/*
 * Maps string keys to parameterless delegates that produce T; Get and GetAll run those delegates
 * on every call, so nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.SPS.Utility
{
    class AbstractFactory<T>
    {
        private readonly Dictionary<string, Func<T>>
            _factoryMethods = new Dictionary<string, Func<T>>();

        internal void RegisterFactoryMethod(string key, Func<T> method)
        {
            // Assigning through the indexer replaces the delegate for an existing key instead of
            // throwing.
            _factoryMethods[key] = method;
        }

        internal IEnumerable<T> GetAll()
        {
            // The result is lazy: the delegates run only when it is enumerated, and again on each
            // enumeration.
            return _factoryMethods.Select(p => p.Value());
        }

        internal T Get(string key)
        {
            // An unknown key yields default(T) instead of throwing.
            return !_factoryMethods.ContainsKey(key) ? default(T) : _factoryMethods[key]();
        }

        internal bool Has(string key)
        {
            return _factoryMethods.ContainsKey(key);
        }
    }
}
