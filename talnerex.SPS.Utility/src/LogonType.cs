namespace talnerex.SPS.Utility
{
    /// <remarks>LogonType - identifies the mode of login. Used in combinition with <see cref="LogonProvider"/>.</remarks>
    public enum LogonType
    {
        /// <summary>
        /// Identifies the mode of login as a Terminal/RDP Client login when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        Logon32LogonInteractive = 2,

        /// <summary>
        /// Identifies the mode of login as a Network Logon when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        Logon32LogonNetwork = 3,

        /// <summary>
        /// Identifies the mode of login as a Batch Logon when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        Logon32LogonBatch = 4,
      
        /// <summary>
        /// Identifies the mode of login as a Service Logon when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        Logon32LogonService = 5,

        /// <summary>
        /// Identifies the mode of login as a Unlock when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        /// <value>7</value>
        Logon32LogonUnlock = 7,

        /// <summary>
        /// Identifies the mode of login as a NetworkCleartext Logon when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        /// <value>8</value>
        Logon32LogonNetworkCleartext = 8,

        /// <summary>
        /// Identifies the mode of login as a New Credential Logon when used in combination with <see cref="LogonProvider.LogonUser"> LogonUser</see>.
        /// </summary>
        Logon32LogonNewCredentials= 9,
    }
}
