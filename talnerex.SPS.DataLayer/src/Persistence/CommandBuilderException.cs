/*
 * Persistence exception whose message ResourceHelper looks up from a resource type and key,
 * optionally formatted with arguments and wrapping an inner exception. It carries ClassName and
 * AttributeName and writes both into serialization data, so they survive serialization together
 * with the base message.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Resources;

namespace talnerex.SPS.DataLayer.Persistence
{
    [Serializable]
    public class CommandBuilderException : ApplicationException
    {
        #region instance fields

        private readonly string _className;
        private readonly string _attributeName;

        #endregion

        #region lifetime
        internal CommandBuilderException(Type resourceType, Exception innerException, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args), innerException)
        {
        }

        internal CommandBuilderException(Type resourceType, string key, params object[] args)
            : base(ResourceHelper.GetString(resourceType, key, args))
        {
        }

        internal CommandBuilderException(Type resourceType, string key)
            : base(ResourceHelper.GetString(resourceType, key))
        {
        }

        /// <summary>
        /// Counterpart of GetObjectData: reads the same className and attributeName entries that
        /// GetObjectData writes, after the base constructor has restored the message and inner
        /// exception.
        /// </summary>
        protected CommandBuilderException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _className = info.GetString("className");
            _attributeName = info.GetString("attributeName");
        }

        #endregion

        /// <summary>
        /// The entry names here must match the ones read by the serialization constructor, or
        /// deserialization fails to find them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("className", _className, typeof(string));
            info.AddValue("attributeName", _attributeName, typeof(string));
            base.GetObjectData(info, context);
        }

        #region properties

        public string ClassName
        {
            get { return _className; }
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }

        #endregion
    }
}
