/*
 * Describes a package. PackageInfo adds identity, vendor, version and update metadata to the base
 * setup settings. Prerequisites give product version bounds and dependent packages, and Apps lists
 * the single-page applications the package ships.
 */
using System;

namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class PackageInfo : GeneralPackageInfo
    {
        public Guid Id { get; set; }

        public string Vendor { get; set; }

        public string CertificateDisplayName { get; set; }

        public string Name { get; set; }

        public string TechnicalName { get; set; }

        public string Description { get; set; }

        public string RequiredLicenses { get; set; }

        /// <summary>
        /// Versions are plain strings, as are the version bounds in PackagePrerequisites and
        /// DependentPackageInfo.
        /// </summary>
        public string Version { get; set; }

        public Guid? UpdatedBy { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays distinct from false.
        /// </summary>
        public bool? MigratedPackage { get; set; }

        public PackagePrerequisites Prerequisites { get; set; }

        public PackageSpaApplication[] Apps { get; set; }
    }

    public class DependentPackageInfo
    {
        public Guid? Id { get; set; }

        public string MinimalRequiredVersion { get; set; }

        public string PackageName { get; set; }

        public string Vendor { get; set; }

        public Guid? FragmentId { get; set; }
    }

    public class PackagePrerequisites
    {
        public string MinimalRequiredProductVersion { get; set; }

        public string MaximumRequiredProductVersion { get; set; }

        public DependentPackageInfo[] DependentPackages { get; set; }
    }
}
