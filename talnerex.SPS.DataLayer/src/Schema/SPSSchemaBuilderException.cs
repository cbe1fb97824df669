/*
 * Reports schema-building failures whose message comes from ResourceHelper, looked up by resource
 * type and key, by resource name, or by type name and key, with any format arguments passed along.
 * The lookups happen in the base-constructor calls, and those constructors are internal, so only
 * this assembly can raise it. The private constructor takes a finished message and serves the
 * type-name factory.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.DataLayer.Schema {
    [Serializable]
    public class SPSSchemaBuilderException : ApplicationException {
        internal SPSSchemaBuilderException(
            Type resourceType, Exception innerException, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args), innerException) {
        }

        internal SPSSchemaBuilderException(Type resourceType, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args)) {
        }

        internal SPSSchemaBuilderException(Type resourceType, string key)
            : base(ResourceHelper.GetString(resourceType, key)) {
        }

        internal SPSSchemaBuilderException(string resourceName, params object[] args)
            : base(ResourceHelper.GetStringByName(resourceName, args)) {
        }

        private SPSSchemaBuilderException(string message, Exception innerException)
            : base(message, innerException) {
        }

        internal static SPSSchemaBuilderException ConstructFromTypeName(string typeName, string key, params object[] args)
        {
            // Casting null to Exception selects the private message constructor; without it, the
            // call could bind to the resource-name overload and look up the resolved text as a
            // name.
            return new SPSSchemaBuilderException(ResourceHelper.GetString(typeName, key, args), (Exception)null);
        }

        protected SPSSchemaBuilderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
