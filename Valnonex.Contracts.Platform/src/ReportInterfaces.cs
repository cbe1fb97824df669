/*
 * Declares the contracts for assembling a client report package from configuration, logs, customer
 * data and attachments, plus two JSON serializer abstractions. A report manager holds a builder
 * and constructs a package either from settings or from attachments. The builder holds export
 * factories and filter delegates that choose which configuration and log entries go into the
 * package.
 */
using System.Collections.Generic;
using Valnonex.Contracts.Platform.Alerting;


namespace Valnonex.Contracts.Platform
{
    public interface IClientReportManager
    {
        IClientReportBuilder Builder { get; set; }
        ClientReportPackge Construct(ClientReportSettings settings);
        /// <summary>
        /// Because attachments defaults to null, Construct() can be called with no arguments, and
        /// implementations then receive null.
        /// </summary>
        ClientReportPackge Construct(IEnumerable<AttachmentInfo> attachments = null);
    }


    public interface IClientReportBuilder
    {
        void Init();
        IConfigurationExportFactory ConfigurationExportFactory { get; set; }
        /// <summary>
        /// The filter receives the factory itself and returns the configurations to include, so a
        /// caller can pass one that returns GetAll() or just a single named configuration.
        /// </summary>
        System.Func<IConfigurationExportFactory, IEnumerable<ConfigurationInfo>> ConfigurationFilter { get; set; }
        void AddConfiguration();
        ILogExportFactory LogExportFactory { get; set; }
        System.Func<ILogExportFactory, IEnumerable<LogInfo>> LogFilter { get; set; }
        void AddLogs();
        void SetCustomer();
        void AddAttachments(IEnumerable<AttachmentInfo> attachments);
        ClientReportPackge GetPackage();
    }


    public interface IConfigurationExportFactory
    {
        IConfigurationProvider ConfigurationProvider { get; set; }
        ConfigurationInfo GetGlobalConfiguration();
        ConfigurationInfo GetWebConfiguration();
        ConfigurationInfo GetApplicationConfiguration();
        ConfigurationInfo GetServiceRepositoryConfiguration();
        ConfigurationInfo GetConfiguration(string name);
        IEnumerable<ConfigurationInfo> GetConfiguration(KnownConfiguration knownConfiguration);
        IEnumerable<ConfigurationInfo> GetAll();
    }

    public interface IConfigurationProvider
    {
        string ApplicationBasePath { get; }
        string ApplicationBinFolder { get; }
        string DbConnectionString { get; }
    }

    public interface IClientReportGenerator
    {
        /// <summary>
        /// zipFile is an out parameter, so every implementation must assign it before returning
        /// normally.
        /// </summary>
        void CreateReport(out string zipFile, bool emailInfoAttachConfiguration, bool emailInfoAttachLogs);
    }

    public interface IDataContractJsonSerializer
    {
        string ToJson(object objectToSerialize, System.Type contractType);
        /// <summary>
        /// knownTypes lists the extra types the serializer must recognize when members hold derived
        /// types.
        /// </summary>
        string ToJson(object objectToSerialize, System.Type contractType, IEnumerable<System.Type> knownTypes);
        string ToJson<T>(T objectToSerialize);
        object GetJsonData(string json, System.Type dataType);
        T GetJsonData<T>(string json);
    }

    public interface IJavaScriptSerializer
    {
        string ToJson(object objectToSerialize, bool includeTypeMetadata);
        string ToJson(object objectToSerialize);
        object GetJsonData(string json, System.Type dataType);
        T GetJsonData<T>(string json);
    }
}
