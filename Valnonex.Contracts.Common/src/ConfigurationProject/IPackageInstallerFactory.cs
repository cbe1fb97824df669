/*
 * Yields a package installer either from a package stream or from a package id.
 */
using System;
using System.IO;

namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public interface IPackageInstallerFactory
    {
        IPackageInstaller Get(Stream stream);

        IPackageInstaller Get(Guid packageId);
    }
}
