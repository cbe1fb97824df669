/*
 * Process-wide cache of XML schemas by key, each stamped with its creation time and treated as
 * absent once older than Lifetime minutes. Instance creates the single cache lazily under a lock,
 * and RegisterSchema stores a schema only when no unexpired entry exists. GetSchema indexes the
 * dictionary directly, so an unknown key throws KeyNotFoundException, while SchemaExists checks
 * for the key first.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;

namespace talnerex.SPS.DataLayer.Serialize
{
    class SchemaItem
    {
        private XmlSchema schema;
        private DateTime created;

        public XmlSchema Schema
        {
            get { return this.schema; }
            set { this.schema = value; }
        }

        public DateTime Created
        {
            get { return this.created; }
            set { this.created = value; }
        }

        public SchemaItem(XmlSchema schema)
        {
            this.schema = schema;
            this.created = System.DateTime.Now;
        }
    }

    class SchemaCache
    {
        /// <summary>
        /// Declared volatile so that the double-checked null test in Instance sees a fully
        /// published instance.
        /// </summary>
        private static volatile SchemaCache _instance;
        private readonly Dictionary<string, SchemaItem> cache;

        public static SchemaCache Instance()
        {
            if (null == SchemaCache._instance)
            {
                lock (typeof(SchemaCache))
                {
                    if (null == SchemaCache._instance)
                    {
                        SchemaCache._instance = new SchemaCache();
                    }
                }
            }
            return SchemaCache._instance;
        }



        /// <summary>
        /// Minutes an entry stays valid; -1 means no expiry, and anything below -1 is clamped to
        /// -1.
        /// </summary>
        public int Lifetime
        {
            get { return this.lifetime; }
            set
            {
                if (value < -1)
                    this.lifetime = -1;
                else
                    this.lifetime = value;	// -1 = unbegrenzt lifetime
            }
        }
        /// <summary>
        /// Default 0: an entry counts as valid only while Created plus zero minutes is not earlier
        /// than now, so it expires almost at once.
        /// </summary>
        private int lifetime = 0;

        public SchemaCache()
        {
            cache = new Dictionary<string, SchemaItem>();
        }

        public XmlSchema GetSchema(string key)
        {
            SchemaItem si = cache[key];
            // With Lifetime 10, an entry created at time t is returned through t plus 10 minutes
            // and null afterwards.
            if (this.Lifetime == -1 || si.Created.AddMinutes(this.Lifetime).CompareTo(System.DateTime.Now) >= 0)
                return si.Schema;
            else
                return null;
        }

        public bool SchemaExists(string key)
        {
            if (cache.ContainsKey(key))
            {
                SchemaItem si = cache[key];
                if (this.Lifetime == -1 || si.Created.AddMinutes(this.Lifetime).CompareTo(System.DateTime.Now) >= 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public void RegisterSchema(string key, XmlSchema schema)
        {
            // An expired entry is overwritten with a fresh timestamp; a live entry is kept and the
            // new schema is ignored.
            if (!this.SchemaExists(key))
            {
                cache[key] = new SchemaItem(schema);
            }
        }
    }
}
