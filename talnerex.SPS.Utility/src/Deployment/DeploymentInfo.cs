/*
 * Reads workgroup deployment settings once and exposes them through a singleton. The settings come
 * from the config file of the setup executable in the same folder as the running assembly. The
 * constructor runs the first time `Instance` is read, through the nested provider class. If
 * workgroup mode is enabled and any of the four server names is blank, the constructor throws.
 * Because that happens in a static field initializer, callers of `Instance` get a
 * TypeInitializationException. `EvaluateLogin` then uses the stored server names to move a login
 * onto the server that fits a given context.
 */
namespace talnerex.SPS.Utility.Deployment
{
    using System;
    using System.Configuration;
    using System.DirectoryServices.AccountManagement;
    using System.IO;
    using System.Reflection;
    using talnerex.SPS.Instrumentation;
    using talnerex.SPS.Security;
    using log4net;

    public class DeploymentInfo
    {
        private ILog _log = LoggerManager.GetLogger(typeof(DeploymentInfo));

        private DeploymentInfo()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string setupApp = Path.Combine(appPath, @"Valnonex.Setup.exe");
            // Without the setup executable, every setting falls back to off or empty, so the
            // validation below never runs and logins pass through unchanged.
            if (File.Exists(setupApp))
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(setupApp);
                // A missing key yields false or an empty string. The defaults passed to
                // ConvertHelper only apply when the key exists.
                WorkgroupMode = config.AppSettings.Settings["Workgroup.Enabled"] != null ? ConvertHelper.ParseBool(config.AppSettings.Settings["Workgroup.Enabled"].Value, false) : false;
                ApplicationServer = config.AppSettings.Settings["Workgroup.ApplicationServer"] != null ? ConvertHelper.ParseString(config.AppSettings.Settings["Workgroup.ApplicationServer"].Value, String.Empty) : string.Empty;
                // The read order matters: ApplicationServer must be set first because it is the
                // fallback here, and DatabaseServer is in turn the fallback for the analysis and
                // reporting servers.
                DatabaseServer = config.AppSettings.Settings["Workgroup.DatabaseServer"] != null ? ConvertHelper.ParseString(config.AppSettings.Settings["Workgroup.DatabaseServer"].Value, ApplicationServer) : string.Empty;
                AnalysisServer = config.AppSettings.Settings["Workgroup.AnalysisServer"] != null ? ConvertHelper.ParseString(config.AppSettings.Settings["Workgroup.AnalysisServer"].Value, DatabaseServer) : string.Empty;
                ReportingServer = config.AppSettings.Settings["Workgroup.ReportingServer"] != null ? ConvertHelper.ParseString(config.AppSettings.Settings["Workgroup.ReportingServer"].Value, DatabaseServer) : string.Empty;
            }
            else
            {
                WorkgroupMode = false;
                ApplicationServer = String.Empty;
                DatabaseServer = String.Empty;
                AnalysisServer = String.Empty;
                ReportingServer = String.Empty;
            }

            _log.InfoFormat("Workgroup Mode: {0}", WorkgroupMode);
            if (WorkgroupMode)
            {
                _log.InfoFormat("Application Server: {0}, Database Server: {1}, Analysis Server: {2}, Reporting Server: {3}", ApplicationServer, DatabaseServer, AnalysisServer, ReportingServer);
                // In workgroup mode, all four names must be non-blank, whitespace included, or the
                // constructor fails.
                if (!string.IsNullOrWhiteSpace(ApplicationServer) && !string.IsNullOrWhiteSpace(DatabaseServer) && !string.IsNullOrWhiteSpace(AnalysisServer) && !string.IsNullOrWhiteSpace(ReportingServer))
                {
                }
                else
                {
                    throw new Exception(string.Format("Configuration for Workgroup is wrong. Application Server: {0}, Database Server: {1}, Analysis Server: {2}, Reporting Server: {3}", ApplicationServer, DatabaseServer, AnalysisServer, ReportingServer));
                }
            }
        }

        public static DeploymentInfo Instance
        {
            get { return SingletonProvider._instance; }
        }

        private static class SingletonProvider
        {
            /// <summary>
            /// The runtime initializes this field once, on first access to the nested class, which
            /// makes creation lazy and thread-safe.
            /// </summary>
            internal static readonly DeploymentInfo _instance = new DeploymentInfo();
        }

        /// <summary>
        /// The setters are public, so values can be changed after construction without passing
        /// through the validation above.
        /// </summary>
        public bool WorkgroupMode { get; set; }
        public string ApplicationServer { get; set; }
        public string DatabaseServer { get; set; }
        public string AnalysisServer { get; set; }
        public string ReportingServer { get; set; }

        /// <summary>
        /// In workgroup mode, the login is parsed into an AccountInfo and only its Account part is
        /// kept. A new AccountInfo is then built from the server for the context and that account,
        /// and its FullName is returned. Outside workgroup mode, or for any other context, the
        /// login comes back unchanged.
        /// </summary>
        public string EvaluateLogin(string login, LoginContext context)
        {
            if (WorkgroupMode)
            {
                AccountInfo sourceAccount = new AccountInfo(login);
                switch (context)
                {
                    case LoginContext.ApplicationServer:
                        return new AccountInfo(ApplicationServer, sourceAccount.Account).FullName;
                    case LoginContext.DatabaseServer:
                        return new AccountInfo(DatabaseServer, sourceAccount.Account).FullName;
                    case LoginContext.AnalysisServices:
                        return new AccountInfo(AnalysisServer, sourceAccount.Account).FullName;
                    case LoginContext.ReportingServices:
                        return new AccountInfo(ReportingServer, sourceAccount.Account).FullName;
                    default:
                        return login;
                }
            }

            return login;
        }
    }
}
