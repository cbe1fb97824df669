/*
 * Data source that reads from a REST URL with an account and an authentication scheme. Type always
 * returns Rest, and its protected setter discards any value, so deserialization cannot change it.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource
{
    [System.Serializable]
    [DataContract]
    public sealed class RestDataSource : GenericDataSource
    {
        [DataMember(Name = "Type")]
        public override DataSourceType Type
        {
            get
            {
                return DataSourceType.Rest;
            }
            protected set
            {
            }
        }

        [DataMember(Name = "Url")]
        public string Url { get; set; }

        [DataMember(Name = "Account")]
        public string Account { get; set; }
        /// <summary>
        /// Excluded from serialization; of the two password properties, only NewPassword is
        /// serialized.
        /// </summary>
        [IgnoreDataMember]
        public string Password { get; set; }
        [DataMember(Name = "NewPassword")]
        public string NewPassword { get; set; }
        [DataMember(Name = "AuthenticationType")]
        public ServerAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Normal is 0, so an unset AuthenticationType means Normal.
        /// </summary>
        public enum ServerAuthenticationType
        {
            Normal,
            Basic,
            Digest,
            OAuth,
        }
    }
}
