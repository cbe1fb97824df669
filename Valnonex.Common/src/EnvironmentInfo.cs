/*
 * Static helpers that report OS and process bitness, pick a Program Files folder, read this
 * assembly's product version and find the folder above the assembly's own directory.
 * CurrentVersion computes its value once and keeps it in a static field, while the other members
 * recompute on every read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Valnonex.Common
{
    /// <summary>
    /// Provides information about the current system environment.
    /// </summary>
    public static class EnvironmentInfo
    {
        /// <summary>
        /// Cache for CurrentVersion. It stays null until a read succeeds, so a failed parse is
        /// tried again on the next read.
        /// </summary>
        private static Version _currentVersion;

        /// <summary>
        /// Indicates whether the system is 64 Bit OS.
        /// </summary>
        public static bool Is64BitOs => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Indicates whether the process is 64 Bit process.
        /// </summary>
        public static bool Is64BitProcess => Environment.Is64BitProcess;
        
        /// <summary>
        /// Gets the path of the ProgramFiles folder.
        /// </summary>
        public static string ProgramFilesPath => Environment.Is64BitOperatingSystem ?
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) :
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        public static Version CurrentVersion
        {
            get
            {
                if (_currentVersion == null)
                {
                    string productVersion;

                    var assembly = typeof(EnvironmentInfo).Assembly;
                    // When the informational version attribute is present it is used, and its
                    // text, not the numeric assembly version, is what gets parsed below.
                    if (assembly.IsDefined(typeof(AssemblyInformationalVersionAttribute), false))
                    {
                        productVersion =
                            assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                                .OfType<AssemblyInformationalVersionAttribute>()
                                .First()
                                .InformationalVersion;
                    }
                    else
                    {
                        // Both choices name a type in this same assembly, so the file version
                        // resource read next always belongs to this assembly's file.
                        var fileAssemblyTypes = assembly.EntryPoint == null
                            ? typeof(EnvironmentInfo)
                            : assembly.EntryPoint.ReflectedType;

                        var fileAssemblyInfo = FileVersionInfo.GetVersionInfo(fileAssemblyTypes.Module.FullyQualifiedName);

                        productVersion = fileAssemblyInfo.ProductVersion;
                    }

                    _currentVersion = new Version(productVersion);
                }

                return _currentVersion;
            }
        }

        /// <summary>
        /// Returns the parent folder of the assembly's folder
        /// </summary>
        public static string CurrentFolder
        {
            get
            {
                var path = Path.GetDirectoryName(new Uri(typeof(EnvironmentInfo).Assembly.CodeBase).LocalPath);
                var directory = new DirectoryInfo(path);
                // An assembly at C:\App\bin\Lib.dll yields C:\App. At a drive root there is no
                // parent, so the directory itself (C:\) is returned.
                return directory.Parent == null 
                    ? directory.FullName 
                    : directory.Parent.FullName;
            }
        }
    }
}
