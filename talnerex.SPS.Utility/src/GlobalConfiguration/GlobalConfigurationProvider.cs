/*
 * Gives the process one shared entry point to each group of global configuration, each group
 * obtained from a replaceable configuration data layer factory. Every accessor and ReloadSettings
 * run their work through ExecuteInSecurityContext, which installs a system principal when the
 * thread has no SpsPrincipal and wraps the call in a business-logic security context. When the
 * singleton is created it subscribes to the configuration-changed event of Provider.Instance, so
 * such a change triggers ReloadSettings. That method reinitializes the system settings, reloads
 * the global and then the system configuration readers, and finally raises ConfigurationUpdated.
 */
namespace talnerex.SPS.Utility.GlobalConfiguration
{
    using Valnonex.Common.Configuration;
    using System;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading;
    using talnerex.SPS.Config;
    using talnerex.SPS.Security;
    using talnerex.SPS.Utility.GlobalConfiguration.ContractManager;

    /// <summary>
    /// Instances can only come from the private constructor, reached through Instance.
    /// </summary>
    public sealed class GlobalConfigurationProvider
    {
        /// <summary>
        /// Every accessor and ReloadSettings read this property at call time, so assigning another
        /// factory redirects all later lookups and reloads to it.
        /// </summary>
        public IConfigurationDataLayerFactory ConfigurationFactory { get; set; } = ConfigurationDataLayerFactory.Instance;
        
        // The event
        public event EventHandler ConfigurationUpdated = delegate { };
        
        /// <summary>
        /// Global configuration constructor
        /// </summary>
        private GlobalConfigurationProvider()
        {
            // Subscribed once, when the singleton is created, and never removed; the handler
            // ignores sender and arguments.
            Provider.Instance.OnGlobalConfigurationChanged += (_, _) => this.ReloadSettings();
        }
        
        /// <summary>
        /// Returns whatever action returns, after running it inside a SpsBizLogicSecurityContext.
        /// </summary>
        private static T ExecuteInSecurityContext<T>(Func<T> action)
        {
            // Saved so the finally block can put back exactly the principal the caller had.
            IPrincipal previousPrincipal = Thread.CurrentPrincipal;
            bool principalSet = false;

            try
            {
                // An existing SpsPrincipal is kept as is, so a caller's own user context is used;
                // any other principal, or none, is replaced by the system identity.
                if (!(Thread.CurrentPrincipal is SpsPrincipal))
                {
                    // Construct a dummy identity with zero guids for user and sessionId
                    // If for some reason functionality comes into this class that relies
                    // on an actually existing user, we need to use a real context here.
                    // This will be required when we introduce ACL into the configuration.
                    Thread.CurrentPrincipal = new SpsPrincipal(
                        new SpsIdentity("System", Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty));

                    // Records that the principal was replaced, so the finally block restores only
                    // a principal this method changed.
                    principalSet = true;
                }

                // The context is disposed even if action throws, and before the finally block
                // restores the principal.
                using (SpsBizLogicSecurityContext context = new SpsBizLogicSecurityContext())
                {
                    return action();
                }
            }
            finally
            {
                // Restoration also runs when action throws, so the system identity does not stay
                // on the thread after the call.
                if (principalSet)
                {
                    // Restore original principal
                    Thread.CurrentPrincipal = previousPrincipal;
                }
            }
        }
        
        #region singleton provider pattern

        /// <summary>
        /// The singleton holder class
        /// </summary>
        private static class SingletonProvider
        {
            /// <summary>
            /// Built by the nested class's static initializer on first access to Instance; the
            /// runtime runs that initializer once, so the constructor and its event subscription
            /// run once.
            /// </summary>
            internal static readonly GlobalConfigurationProvider SingleInstance = new GlobalConfigurationProvider();
        }

        /// <summary>
        /// Gets the singleton configuration provider instance.
        /// </summary>
        public static GlobalConfigurationProvider Instance => SingletonProvider.SingleInstance;

        #endregion

        #region system configuration
        
        /// <summary>
        /// Gets the system settings provider instance.  Note, this value is not reloadable, since the system configuration
        /// is a singleton that is user-controlled (in the "properties" file).  The only way to reload the properties file
        /// would be to restart the associated service (for Valnonex.SPS.Service).
        /// </summary>
        public Provider SystemSettings => Config.Provider.Instance;

        #endregion

        #region Support Configuration Accessors

        /// <summary>Gets the ServiceDesk group configuration.</summary>
        public ServiceDeskConfigurationAttributes ServiceDeskConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new ServiceDeskConfigurationAttributes()));

        /// <summary>
        /// Like every accessor, builds a new attributes object on each read and hands it to
        /// GetOrAdd inside the security context; the caller gets whatever instance the factory
        /// returns for it.
        /// </summary>
        public ServiceDeskTimeTrackingConfigurationAttributes ServiceDeskTimeTrackingConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new ServiceDeskTimeTrackingConfigurationAttributes()));

        /// <summary>Gets the service catalog configuration.</summary>
        public ServiceCatalogConfigurationAttributes ServiceCatalogConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new ServiceCatalogConfigurationAttributes()));
        
        #endregion

        #region Global Configuration Accessors

        /// <summary>Gets the Global group configuration.</summary>
        public ConfigurationAttributes GlobalConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new ConfigurationAttributes()));
        
        #region email robot
        
        /// <summary>Gets the Email Robot group configuration.</summary>
        public EMailRobotConfigurationAttributes EMailRobotConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new EMailRobotConfigurationAttributes()));
        
        #endregion

        #region assetmanagement

        /// <summary>
        /// The asset-management accessors follow the same pattern: a new attributes instance per
        /// read, resolved through GetOrAdd.
        /// </summary>
        public LicenseManagementConfigurationAttributes LicenseManagementConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new LicenseManagementConfigurationAttributes()));

        public AssetManagementConfigurationAttributes AssetManagementConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new AssetManagementConfigurationAttributes()));
        
        public ContractManagementConfigurationAttributes ContractManagementConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new ContractManagementConfigurationAttributes()));
        
        #endregion
        
        #region security

        public SecurityConfigurationAttributes SecurityConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new SecurityConfigurationAttributes()));

        #endregion
        
        #region feedback

        public FeedbackConfigurationAttributes FeedbackConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new FeedbackConfigurationAttributes()));

        #endregion
        
        #region marketplace
        
        public MarketplaceConfigurationAttributes MarketplaceConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new MarketplaceConfigurationAttributes()));
        
        #endregion
        
        #region identity accounts 

        public M42AccountsConfigurationAttributes M42AccountsConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new M42AccountsConfigurationAttributes()));
        
        #endregion
        
        #region mobile applications 

        public MobileApplicationsConfigurationAttributes MobileApplicationsConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new MobileApplicationsConfigurationAttributes()));
        
        public PushNotificationsAttributes PushNotificationsConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new PushNotificationsAttributes()));
        
        #endregion
        
        #region master data

        public MasterDataConfigurationAttributes MasterDataConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new MasterDataConfigurationAttributes()));
        
        #endregion
        
        #region workflows

        public WorkflowEngineConfigurationAttributes WorkflowEngineConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new WorkflowEngineConfigurationAttributes()));

        #endregion
        
        #region main configuration
        
        public FrontEndConfigurationAttributes FrontEndConfiguration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new FrontEndConfigurationAttributes()));

        #endregion
        
        #region main configuration

        /// <summary>
        /// Returns a GlobalConfigurationAttributes, a different type from the
        /// ConfigurationAttributes returned by GlobalConfiguration.
        /// </summary>
        public GlobalConfigurationAttributes Configuration =>
            ExecuteInSecurityContext(() =>
                this.ConfigurationFactory.GetOrAdd(new GlobalConfigurationAttributes()));

        #endregion
        
        #endregion

        /// <summary>
        /// Reload all settings through the Configuration Data Layer Factory
        /// Note: THIS CODE IS NOT THREAD SAFE!
        /// </summary>
        public void ReloadSettings()
        {
            // System settings are initialized first, then global readers, then system readers, all
            // within one security context. A null reader list is skipped by the null-conditional
            // operator, as is any null reader in a list. WithDegreeOfParallelism(1) limits PLINQ
            // to one worker, so readers reload one at a time, possibly on a thread other than the
            // caller's.
            ExecuteInSecurityContext(() =>
            {
                // reload system configuration
                this.SystemSettings
                    .Initialize();
                
                // reload global configuration readers
                this.ConfigurationFactory.GetGlobalConfigurationReaders()?.AsParallel()
                    .WithDegreeOfParallelism(1)
                    .ForAll(reader => reader?.Reload());
                
                // reload system configuration readers
                this.ConfigurationFactory.GetSystemConfigurationReaders()?.AsParallel()
                    .WithDegreeOfParallelism(1)
                    .ForAll(reader => reader?.Reload());
                
                // The value is discarded; it exists only because ExecuteInSecurityContext takes a
                // Func. ConfigurationUpdated is raised after the security context ends, and it is
                // not raised at all if any reload throws.
                return true;
            });
            
            // Fire the changed event
            this.ConfigurationUpdated(this, EventArgs.Empty);
        }
    }
}
