/*
 * Warning codes a PackageException may carry, numbered consecutively from 1991 to 1994.
 */
namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public enum PackageWarningCode
    {
        ShouldInstallHigherVersion = 1991,
        NoUninstallXml = 1992,
        RequiredByOtherPackages = 1993,
        UsedByOtherProjects = 1994
    }
}
