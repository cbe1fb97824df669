/*
 * A package's single-page application: its name, URL, start page, static folder and file strings,
 * and its STS clients.
 */
namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class PackageSpaApplication
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string StartPage { get; set; }

        public string StaticFolders { get; set; }

        public string StaticFiles { get; set; }

        public PackageStsClient[] Sts { get; set; }
    }
}
