/*
 * Turns a dictionary into a list of key/value pair objects so that XmlSerializer, which cannot
 * handle IDictionary, can write it under a "dictionary" root. ToDictionary turns the list back
 * into a dictionary. XmlSerializer needs the public parameterless constructors to create the list
 * and each pair while reading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Valnonex.Common.Collections
{
    [System.Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionaryWrapper<TKey, TValue> : List<SerializableDictionaryWrapper<TKey, TValue>.SerializableDictionaryPair>
    {
        public SerializableDictionaryWrapper()
        {
        }

        public SerializableDictionaryWrapper(IDictionary<TKey, TValue> dict)
        {
            // Copies each pair in the dictionary's enumeration order. A null dict makes Select
            // throw ArgumentNullException.
            AddRange(dict.Select(a => new SerializableDictionaryPair(a)));
        }

        public Dictionary<TKey, TValue> ToDictionary()
        {
            // Resolves to LINQ's Enumerable.ToDictionary, so two pairs with the same key make it
            // throw ArgumentException.
            return this.ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        ///     Valid xml name
        /// </summary>
        [System.Serializable]
        public sealed class SerializableDictionaryPair
        {
            public SerializableDictionaryPair()
            {
            }

            public SerializableDictionaryPair(KeyValuePair<TKey, TValue> keyValuePair)
            {
                Key = keyValuePair.Key;
                Value = keyValuePair.Value;
            }

            public SerializableDictionaryPair(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }

            public TKey Key { get; set; }
            public TValue Value { get; set; }

            public override string ToString()
            {
                return $"{Key}: {Value}";
            }
        }
    }
}
