/*
 * Builds ConfigurationInfo records that say where the application's configuration lives, either as
 * file paths under the provider's folders or as XML snapshots dumped from database tables. The
 * constructor registers five parameterless builders in a keyed factory. Lookups by string name, by
 * flag set or for all entries then go through that factory. The path-based builders only combine
 * paths and never check that the files exist. The database-backed builders share one helper that
 * reads IDs from a type table and copies the matching rows of several class tables into a temp XML
 * file.
 */
using System.Collections.Generic;
using Valnonex.Contracts.Platform;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;
using System;

namespace talnerex.SPS.Utility
{
    public class ConfigurationExportFactory : IConfigurationExportFactory
    {
        /// <summary>
        /// Single name-to-builder map, filled once in the constructor; every public lookup method
        /// below reads from it rather than calling the builders directly.
        /// </summary>
        private readonly AbstractFactory<ConfigurationInfo>
            _factory = new AbstractFactory<ConfigurationInfo>();

        /// <summary>
        /// Factories are keyed by the enum member names, which is what the flag-based lookup below
        /// relies on.
        /// </summary>
        public ConfigurationExportFactory(IConfigurationProvider configurationProvider = null)
        {
            _factory.RegisterFactoryMethod(KnownConfiguration.GlobalConfiguration.ToString(), GetGlobalConfiguration);
            _factory.RegisterFactoryMethod(KnownConfiguration.WebConfiguration.ToString(), GetWebConfiguration);
            _factory.RegisterFactoryMethod(KnownConfiguration.ApplicationConfiguration.ToString(), GetApplicationConfiguration);
            _factory.RegisterFactoryMethod(KnownConfiguration.ServiceRepositoryConfiguration.ToString(), GetServiceRepositoryConfiguration);
            _factory.RegisterFactoryMethod(KnownConfiguration.InstalledPackages.ToString(), GetInstalledPackagesConfiguration);
            // A null argument falls back to AppGlobalConfigurationProvider; the setter is public
            // and builders read the property at call time, so a later replacement changes what
            // they return.
            ConfigurationProvider = configurationProvider ?? new AppGlobalConfigurationProvider();
        }

        public IConfigurationProvider ConfigurationProvider { get; set; }

        public ConfigurationInfo GetGlobalConfiguration()
        {
            // Eleven class tables are filtered by the IDs found in SPSGlobalConfigurationType, and
            // all of them land in one file named GlobalConfiguration.config.
            return GetSPSObjectsAsConfiguration("GlobalConfiguration", "SPSGlobalConfigurationType", new[] { "SPSGlobalConfigurationClassBase", "SPSCommonClassBase", "SPSGlobalConfigurationClassServiceCatalog", "SPSGlobalConfigurationClassServiceDesk", "SPSGlobalConfigurationClassMailBox", "SPSAlertingConfiguration", "SPSGlobalConfigurationClassLicenseManagement", "SPSGlobalConfigurationClassServices", "SPSGlobalConfigurationClassContractManagement", "PDRDwpConfigurationClass", "PDRDwpFrontendConfigurationClass" });
        }

        public ConfigurationInfo GetWebConfiguration()
        {
            var webConf = new ConfigurationInfo { Name = "Web" };
            // With an ApplicationBasePath of C:\App the entry is C:\App\web\web.config.
            webConf.Files = new[] { new Valnonex.Contracts.Platform.FileInfo { Path = Path.Combine(ConfigurationProvider.ApplicationBasePath, "web", "web.config") } };
            return webConf;
        }

        public ConfigurationInfo GetApplicationConfiguration()
        {
            var appConf = new ConfigurationInfo { Name = "Application" };
            // Twelve entries: nine under ApplicationBinFolder and three under ApplicationBasePath.
            // The svc entry uses the same folder as the ServiceRepository one, with a file name
            // that differs only in letter case.
            appConf.Files = new[]
            {
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "SPS.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "SPSRef.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "HostCommon.exe.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "HostCommonX86.exe.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "HostScheduler.exe.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "Valnonex.log.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "Services.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "talnerex.SPS.DataLayer.dll.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBasePath, "WM", "config.json")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBasePath, "WM", "package.json")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBasePath, "svc", "Web.config")},
                new Valnonex.Contracts.Platform.FileInfo {Path = Path.Combine(ConfigurationProvider.ApplicationBinFolder, "Valnonex.Auth.STS.dll.config")}
            };
            return appConf;
        }

        public ConfigurationInfo GetServiceRepositoryConfiguration()
        {
            var svcConf = new ConfigurationInfo { Name = "ServiceRepository" };
            // Same single-file pattern as GetWebConfiguration, rooted in the svc folder.
            svcConf.Files = new[] { new Valnonex.Contracts.Platform.FileInfo { Path = Path.Combine(ConfigurationProvider.ApplicationBasePath, "svc", "web.config") } };
            return svcConf;
        }

        public ConfigurationInfo GetInstalledPackagesConfiguration()
        {
            // Uses the same helper as the global configuration, but with the package type table
            // and three package class tables, giving InstalledPackages.config.
            return GetSPSObjectsAsConfiguration("InstalledPackages", "SPSPackageType", new[] { "SPSPackageClassBase", "SPSPackageVersion", "SPSPackageInstallationResult" });
        }

        /// <summary>
        /// Each call makes a new random temp folder that is left behind; the returned info points
        /// at a file inside it.
        /// </summary>
        private ConfigurationInfo GetSPSObjectsAsConfiguration(string configurationName, string typeTableName, IEnumerable<string> classesTables)
        {
            // A random folder name keeps files from separate calls, or separate configuration
            // names, from overwriting each other.
            var di = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var file = Path.Combine(di.FullName, $"{configurationName}.config");
            using (var cn = new SqlConnection(ConfigurationProvider.DbConnectionString))
            {
                cn.Open();
                // Table names are spliced into SQL text, so they must come from the fixed lists in
                // this class.
                var cmd = new SqlCommand($"SELECT ID FROM {typeTableName}", cn);
                var sb = new StringBuilder();
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The value is turned into text before quoting, so non-string ID columns
                        // also fit the IN list.
                        var ID = dr["ID"].ToString();
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        // IDs are quoted with single quotes doubled; with 3 rows the list reads
                        // 'a','b','c' for the IN clause.
                        sb.AppendFormat("'{0}'", ID.Replace("'", "''"));
                    }
                }
                // The DataSet keeps its default name, which becomes the root element of the
                // written XML.
                var ds = new DataSet();
                // With no type rows no class tables are queried and an empty DataSet is still
                // written, so the file always exists.
                if (sb.Length > 0)
                {
                    foreach (var classTable in classesTables)
                    {
                        // All IDs go into one statement per class table; the column name needs
                        // brackets because it contains a hyphen.
                        var sql = $"SELECT * FROM [{classTable}] WHERE [Expression-ObjectID] IN ({sb})";
                        var daClassClass = new SqlDataAdapter(sql, cn);
                        // Each class table becomes a named table in the DataSet, so the XML holds
                        // one section per table.
                        daClassClass.Fill(ds, classTable);
                    }
                }
                // Written inside the using block, so an empty or partly filled DataSet is still
                // saved before the connection closes. An exception from any query leaves the temp
                // folder without a file.
                ds.WriteXml(file);
            }
            var conf = new ConfigurationInfo { Name = configurationName };
            conf.Files = new[] { new Valnonex.Contracts.Platform.FileInfo { Path = file } };
            return conf;
        }

        public ConfigurationInfo GetConfiguration(string name)
        {
            // The name must match an enum member's text, for example "WebConfiguration", because
            // that is how the constructor registered the builders.
            return _factory.Get(name);
        }

        /// <summary>
        /// Requesting WebConfiguration | InstalledPackages keeps exactly those two members and
        /// returns their results in ascending enum value order. All goes straight to GetAll
        /// instead.
        /// </summary>
        public IEnumerable<ConfigurationInfo> GetConfiguration(KnownConfiguration knownConfiguration)
        {
            // Treats the enum as flags: a member is kept when all its bits are in the request and
            // a factory is registered under its name, which filters out composites like All.
            return knownConfiguration == KnownConfiguration.All ? GetAll() : Enum.GetValues(typeof(KnownConfiguration)).OfType<KnownConfiguration>().Where(c => (c & knownConfiguration) == c && _factory.Has(c.ToString())).Select(c => _factory.Get(c.ToString()));
        }

        public IEnumerable<ConfigurationInfo> GetAll()
        {
            // Delegates entirely to the factory, so it yields whatever the registered builders
            // return, including the database-backed ones that create temp files.
            return _factory.GetAll();
        }
    }
}
