/*
 * Settings object passed by reference across application domains, holding a worker id, an enabled
 * flag and free-form parameters, with value equality over all three.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Common.Configuration
{
    public class ConfigurationBase:MarshalByRefObject
    {
        /// <summary>
        /// Only for inheritance use
        /// </summary>
        public Dictionary<string, string> Params;

        public Guid WorkerAppId { get; set; }

        public bool Enabled { get; set; }



        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease no expiry, so the object stays reachable
            // through proxies for as long as they exist.
            return null;
        }


        public override bool Equals(object obj)
        {
            ConfigurationBase cb = obj as ConfigurationBase;

            if (cb == null) return false;
            if (!WorkerAppId.Equals(cb.WorkerAppId)) return false;
            if (!Enabled.Equals(cb.Enabled)) return false;

            // Parameters are compared through `EqualityHelper`, and `GetHashCode` below uses the
            // same three fields so that equal objects hash alike.
            if (!EqualityHelper.CompareDictionary(Params, cb.Params)) return false;

            return true;
        }


        public override int GetHashCode()
        {
            int hash = Enabled.GetHashCode();
            // Multiply-and-xor combining with 397 lets each field affect the result differently
            // from a plain xor.
            hash = (hash * 397) ^ WorkerAppId.GetHashCode();
            hash = (hash * 397) ^ EqualityHelper.HashCodeDictionary(Params);
            return hash;
        }
    }
}
