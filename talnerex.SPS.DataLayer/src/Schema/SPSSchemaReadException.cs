/*
 * Reports schema-reading failures, with the message looked up through ResourceHelper from a
 * resource type and key and formatted with any arguments, optionally wrapping the exception that
 * caused it. The constructors are internal, so only this assembly raises it.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.DataLayer.Schema {
    [Serializable]
    public class SPSSchemaReadException : ApplicationException {
        internal SPSSchemaReadException(Type resourceType, Exception innerException, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args), innerException) {
        }

        internal SPSSchemaReadException(Type resourceType, string key, params object[] args) : base(ResourceHelper.GetString(resourceType, key, args)) {
        }

        internal SPSSchemaReadException(Type resourceType, string key)
            : base(ResourceHelper.GetString(resourceType, key)) {
        }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt from serialized data.
        /// </summary>
        protected SPSSchemaReadException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
