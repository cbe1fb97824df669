using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    /// <summary>
    ///     The exception is used when an error occurs in the DataLayer.  While this exception extends the base exception
    ///     class, it only implements the three common constructors because DataLayer exceptions are not intended to be
    ///     caught.
    /// </summary>
    [Serializable]
    public class ConnectorException : ApplicationException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorException" /> class.
        /// </summary>
        /// <param name="key">The ID of the message in the localization resource of this class.</param>
        /// <param name="resourceType">The type of the class to retrieve the localized resource.</param>
        /// <param name="args">The formatting arguments for the localized message.</param>
        /// <param name="innerException">The orginal exception.</param>
        internal ConnectorException(Type resourceType, Exception innerException, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args), innerException)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorException" /> class.
        /// </summary>
        /// <param name="key">The ID of the message in the localization resource of this class.</param>
        /// <param name="resourceType">The type of the class to retrieve the localized resource.</param>
        /// <param name="args">The formatting arguments for the localized message.</param>
        internal ConnectorException(Type resourceType, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args))
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorException" /> class.
        /// </summary>
        /// <param name="key">The ID of the message in the localization resource of this class.</param>
        /// <param name="resourceType">The type of the class to retrieve the localized resource.</param>
        internal ConnectorException(Type resourceType, string key)
            : base(ResourceHelper.GetString(resourceType, key))
        {
        }

        #region ISerializable Members
        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectorException" /> class.
        /// </summary>
        /// <param name="info">The data necessary to serialize or deserialize an object.</param>
        /// <param name="context">The stream where the object is serialized or deserialized.</param>
        protected ConnectorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
