/*
 * One STS client of a packaged application: the client id, the scope, and the redirect, authorize
 * and logout URLs, all as strings.
 */
namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class PackageStsClient
    {
        public string ClientId { get; set; }

        public string Scope { get; set; }

        public string RedirectUrl { get; set; }

        public string RedirectUrlOverwrite { get; set; }

        public string AuthorizeUrl { get; set; }

        public string LogoutUrl { get; set; }
    }
}
