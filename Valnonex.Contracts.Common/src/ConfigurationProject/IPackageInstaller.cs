/*
 * A contract for a disposable package installer. Init takes a logger and optionally a directory
 * and connection string. PrepareInstallation or PrepareUnInstallation loads a package from a file
 * or stream. Install, Uninstall, Rollback and Validate then act on it, and packages can be queried
 * as DataTables.
 */
using Valnonex.Common;
using System;
using System.Data;
using System.IO;

namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public interface IPackageInstaller : IDisposable
    {
        Guid Id { get; }

        PackageInfo PackageInfo { get; }

        event EventHandler OnExecutionCompleting;

        void Init(
            string installationDirectory,
            string connectionString,
            ILog logger);

        void Init(ILog logger);

        void PrepareInstallation(string packageFile);

        void PrepareInstallation(Stream packageStream);

        void PrepareUnInstallation(string packageFile);

        void Install();

        void Uninstall();

        void Rollback(bool isFirstInstall = false);

        void Validate(PackageInfo packageInfo = null);

        DataTable GetPackage(string where);

        DataTable GetInstalledPackages();
    }
}
