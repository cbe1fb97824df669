/*
 * Exposes application configuration through IConfigurationProvider by forwarding each value lookup
 * to the shared Provider.Instance, while the ConfigurationManagerBase base locates and opens the
 * assembly's own .Config file. Instance is a lazily created singleton built from the executing
 * assembly; the public constructors also let callers create their own instances, including from
 * another assembly. Each constructor relays Provider's OnSystemConfigurationChanged to this
 * class's event, passing on the original sender and arguments.
 */
using System;
using System.Reflection;
using Valnonex.Common;

namespace talnerex.SPS.Config
{
	public class DefaultConfigurationProvider : ConfigurationManagerBase, IConfigurationProvider
	{
		/// <summary>
		/// Lazy&lt;T&gt; in its default mode creates the provider only once, on first access to
		/// Instance, even when several threads ask at the same time.
		/// </summary>
		private static readonly Lazy<IConfigurationProvider> _instance = new Lazy<IConfigurationProvider>(() => new DefaultConfigurationProvider());

		public static IConfigurationProvider Instance => _instance.Value;

        /// <summary>
        /// C# field initializers run before the base constructor, so this field is already set when
        /// base(...) runs.
        /// </summary>
        private readonly Provider _provider = Provider.Instance;

        public DefaultConfigurationProvider() : base(Assembly.GetExecutingAssembly())
        {
            _provider.OnSystemConfigurationChanged += (sender, args) => OnSystemConfigurationChanged?.Invoke(sender, args);
        }

        public event EventHandler OnSystemConfigurationChanged;

        public DefaultConfigurationProvider(Assembly assembly) : base(assembly)
        {
            _provider.OnSystemConfigurationChanged += (sender, args) => OnSystemConfigurationChanged?.Invoke(sender, args);
        }

        public T GetConfigValue<T>(string sectionName, string propertyName, T defaultValue = default(T))
		{
			// Always throws; this provider does not serve typed lookups by section and property.
			throw new NotImplementedException(
				"IConfiguration\t'GetConfigValue' is not supposed to be called for SPS.config");
		}

		public override bool IsInitialized => _provider.IsInitialized;

		public bool GetBoolean(string key, bool defaultVal)
		{
			return _provider.GetBoolean(key, defaultVal);
		}

		public int GetInt(string key, int defaultVal)
		{
		    return _provider.GetInt(key, defaultVal);
		}

		public string ApplicationBasePath => _provider.ApplicationBasePath;

		public string this[string key] => _provider[key];
    }
}
