namespace talnerex.Empirum.Api.Service
{
    /// <summary>
    /// Where and how the service wrappers reach the deployment server. The endpoints are
    /// Protocol://Host:Port/Services/...; by default the server is looked for on this machine.
    /// </summary>
    public class ServiceConnectionInfo
    {
        public ServiceConnectionInfo()
        {
            Protocol = "net.tcp";
            Host = "localhost";
            Port = 9101;
        }

        public string Protocol { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// True: the calls run under the Windows identity of the process (transport security, impersonation).
        /// False: a token is fetched with UserName, Password and DomainName.
        /// </summary>
        public bool UseServiceCredentials { get; set; }

        /// <summary>
        /// Transport encryption with the given account's Windows credentials.
        /// </summary>
        public bool EncryptWcf { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }
    }
}
