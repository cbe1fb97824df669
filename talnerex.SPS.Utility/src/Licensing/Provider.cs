using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Contracts.Platform.Licensing;

namespace talnerex.SPS.Licensing
{
    /// <summary>
    /// The product's licence provider: holds the certificates the licence server confirmed and
    /// answers whether a product (certificate name, e.g. "m42ServiceDesk") is licensed.
    /// Enumerating the provider yields its certificates.
    /// </summary>
    public class Provider : ILicenseProvider, IEnumerable
    {
        public const string m42ServiceDesk = "m42ServiceDesk";
        public const string m42ServiceManagementPlatform = "m42ServiceManagementPlatform";

        private static readonly Lazy<Provider> _instance = new Lazy<Provider>(() => new Provider());
        private readonly object _sync = new object();
        private List<Certificate> _certificates = new List<Certificate>();

        public static Provider Instance => _instance.Value;

        internal Provider()
        {
            Reload();
        }

        public int Version => 1;

        public event Action OnChange;

        /// <summary>
        /// Reloads the certificates from the licence server; a refused request leaves none.
        /// </summary>
        public void Reload()
        {
            IList<Certificate> certificates;
            var loaded = LicenseServer.TryGetCertificates(out certificates)
                ? certificates.Where(c => c != null).ToList()
                : new List<Certificate>();
            lock (_sync)
            {
                _certificates = loaded;
            }
            OnChange?.Invoke();
        }

        public IEnumerator Certificates => GetEnumerator();

        public ICertificate DefaultProductCertificate => Valid().FirstOrDefault(c => c.Product == m42ServiceManagementPlatform);

        public bool IsLicensed()
        {
            return IsLicensed(m42ServiceManagementPlatform);
        }

        public bool IsLicensed(string product)
        {
            if (string.IsNullOrEmpty(product))
                return false;
            return Valid().Any(c => string.Equals(c.Product, product, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An element (e.g. a plugin) is licensed by a certificate for its name whose option names
        /// its id, or that carries no option restriction.
        /// </summary>
        public bool IsLicensed(string elementName, Guid id)
        {
            if (string.IsNullOrEmpty(elementName))
                return false;
            return Valid().Any(c => string.Equals(c.Product, elementName, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(c.Option) || c.Option.IndexOf(id.ToString(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public IEnumerator GetEnumerator()
        {
            lock (_sync)
            {
                return _certificates.ToList().GetEnumerator();
            }
        }

        private IEnumerable<Certificate> Valid()
        {
            var now = DateTime.UtcNow;
            return this.Cast<Certificate>().Where(c => c.IsValid(now));
        }
    }
}
