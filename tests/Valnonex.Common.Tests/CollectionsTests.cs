/*
 * Tests the cache and the observable dictionary created by CacheProvider. The first test covers
 * expiry, a per-entry lifetime, the removal callback on expiry and on ClearAll, and filtering by
 * key. The second records every DictionaryChanged event as action, name, key and value, and
 * compares the sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnonex.Common.Collections;
using Valnonex.Common.Dictionaries;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void CacheEntriesExpireAndReportRemoval()
        {
            var provider = new CacheProvider();
            // The cache lifetime is 200 ms; the 400 ms sleep below is twice that, so entry a has
            // expired when it is checked.
            var cache = provider.Create<Guid, string>("c", TimeSpan.FromMilliseconds(200));
            var removed = new List<string>();
            cache.RemovedCallback = (k, v) => removed.Add(v);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();

            cache.AddEntry(a, "a");
            // Entry b gets an explicit lifetime of 3600 so it survives the sleep; the repeated
            // call returns the stored value without running the factory.
            Assert.Equal("b", cache.AddOrGetExisting(b, () => "b", 3600));
            Assert.Equal("b", cache.AddOrGetExisting(b, () => "never"));
            Assert.True(cache.TryGetEntry(a, out var value) && value == "a");
            // Where filters on keys as strings, so the Guid is compared through ToString.
            Assert.Equal(new[] { a.ToString() }, cache.Where(k => k == a.ToString()));

            Thread.Sleep(400);
            // The entry given its own lifetime outlives the cache's lifetime.
            Assert.False(cache.TryGetEntry(a, out _));
            // Only b remains, and the callback has reported the expired value a once.
            Assert.Equal(1, cache.GetCount);
            Assert.Equal(new[] { "a" }, removed);

            provider.ClearAll();
            Assert.Empty(cache.Keys);
            // ClearAll also empties caches the provider created, and the callback reports b as
            // well.
            Assert.Equal(new[] { "a", "b" }, removed);
        }

        [Fact]
        public void ObservableDictionaryReportsEachChange()
        {
            var dictionary = new CacheProvider().CreateDictionary<int, string>("dict");
            var changes = new List<string>();
            dictionary.DictionaryChanged += (s, e) => changes.Add($"{e.Action}:{e.Key}:{e.HashKey}:{e.Value}");

            dictionary[1] = "a";
            dictionary[1] = "b";
            // TryAdd on an existing key fails and raises no event, which is why no entry for c
            // appears.
            Assert.False(dictionary.TryAdd(1, "c"));
            dictionary.GetOrAdd(2, "x");
            dictionary.TryRemove(2, out _);
            dictionary.Clear();

            // Key holds the dictionary name and HashKey the item key; Clear reports Reset with
            // HashKey 0 and no value.
            Assert.Equal(new[] { "Add:dict:1:a", "Replace:dict:1:b", "Add:dict:2:x", "Remove:dict:2:x", "Reset:dict:0:" }, changes);
        }
    }
}
