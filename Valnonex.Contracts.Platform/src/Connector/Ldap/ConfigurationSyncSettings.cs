/*
 * Describes LDAP sync switches and connector workflow statistics. ConfigurationSyncSettings
 * carries five boolean flags, is both a data contract and [Serializable], and copies itself
 * through Clone.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    /// <summary>
    /// Statistics of one connector workflow run, with per-step records; these two classes carry no
    /// serialization attributes.
    /// </summary>
    public class ConnectorWfStatistics
    {
        public Guid ConnectorId { get; set; }
        public DateTime End { get; set; }
        public bool IsPartialPackage { get; set; }
        public long PackageSize { get; set; }
        public ConnectorWfStepStatistics[] Steps { get; set; }
    }

    public class ConnectorWfStepStatistics
    {
        public DateTime Start { get; set; }
    }

    [DataContract]
    [Serializable]
    public class ConfigurationSyncSettings : ICloneable
    {
        [DataMember]
        public bool EnableAccountSynchronization { get; set; }

        [DataMember]
        public bool EnableGroupSynchronization { get; set; }

        [DataMember]
        public bool EnableComputerSynchronization { get; set; }

        [DataMember]
        public bool EnableAccountReset { get; set; }

        [DataMember]
        public bool ConfirmationRequired { get; set; }

        /// <summary>
        /// Copies all five flags into a new instance; because they are bools, the copy and the
        /// original share no state.
        /// </summary>
        public ConfigurationSyncSettings Clone()
        {
            return new ConfigurationSyncSettings()
            {
                EnableAccountSynchronization = this.EnableAccountSynchronization,
                EnableGroupSynchronization = this.EnableGroupSynchronization,
                EnableComputerSynchronization = this.EnableComputerSynchronization,
                EnableAccountReset = this.EnableAccountReset,
                ConfirmationRequired = this.ConfirmationRequired
            };
        }

        /// <summary>
        /// Explicit ICloneable member that forwards to the typed Clone, so both paths return the
        /// same kind of copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
