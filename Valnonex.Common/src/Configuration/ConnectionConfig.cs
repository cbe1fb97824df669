/*
 * Holds a connection description (a ConnectionType, a connection string and free-form string
 * parameters) and compares by value. Two configs with equal parts are therefore Equal and hash
 * alike. Deriving from MarshalByRefObject lets it cross application domain boundaries by
 * reference.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Common.Configuration
{
    public class ConnectionConfig : MarshalByRefObject
    {
        public ConnectionType ConnectionType { get; set; }

        public string ConnectionString { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public static readonly string ApiTokenKey = "ApiToken";
        public static readonly string ApiTokenExchangeUrlKey = "TokenExchangeUrl";

        public ConnectionConfig()
        {
        }

        public ConnectionConfig(ConnectionType connectionType, string connectionString, Dictionary<string, string> parameters = null)
        {
            ConnectionType = connectionType;
            ConnectionString = connectionString;

            // Parameters are copied into this object's own dictionary, so later edits to the
            // caller's dictionary do not reach it.
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    Parameters[param.Key] = param.Value;
                }
            }
        }

        public string this[string key]
        {
            // Reading an absent key throws KeyNotFoundException. Setting a key adds or overwrites
            // its value.
            get { return Parameters[key]; }
            set { Parameters[key] = value; }
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease an infinite lifetime, so the proxy never
            // expires.
            return null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ConnectionConfig;

            return other != null
                   && ConnectionType == other.ConnectionType
                   && ConnectionString == other.ConnectionString
                   && EqualityHelper.CompareDictionary(Parameters, other.Parameters);
        }

        public override int GetHashCode()
        {
            int hashCode = (int) ConnectionType;
            hashCode = (hashCode*397) ^ (ConnectionString != null ? ConnectionString.GetHashCode() : 0);
            // For example, RestApi (2) with a null string gives 2*397 ^ 0 = 794, and then
            // (794*397) is XORed with the parameter hash.
            hashCode = (hashCode*397) ^ EqualityHelper.HashCodeDictionary(Parameters);

            return hashCode;
        }
    }
}
