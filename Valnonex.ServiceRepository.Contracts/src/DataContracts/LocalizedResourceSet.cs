/*
 * Serves as a base for sets of localized resources kept under string keys. Subclasses call the Get
 * methods to fetch an entry or create it on first request, and call the Set methods to replace an
 * entry. Every entry made or stored this way is given the set's supported-culture list. Assigning
 * SupportedCultures later pushes the new list to every stored entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class LocalizedResourceSet
    {
        private int[] _supportedCultures;
        /// <summary>
        /// Values are stored as object so one dictionary can hold entries of different generic
        /// types. The Get methods cast them back and throw InvalidCastException if a key is read
        /// with different type arguments than it was stored with.
        /// </summary>
        private Dictionary<string, object> _resourceCollections = new Dictionary<string, object>();
        private Dictionary<string, object> _localizedResources = new Dictionary<string, object>();

        protected LocalizedResourceSet( int[] supportedCultures )
        {
            SupportedCultures = supportedCultures;
        }

        protected virtual LocalizedResourceCollection<T, TLocalization> CreateResourceSet<T, TLocalization>( string key )
        {
            // The assignment expression both stores the new collection under the key, replacing
            // any existing entry, and yields it as the return value.
            return (LocalizedResourceCollection<T, TLocalization>)( _resourceCollections[key] = new LocalizedResourceCollection<T, TLocalization>( SupportedCultures ) );
        }

        protected LocalizedResourceCollection<T, TLocalization> GetResourceCollection<T, TLocalization>( string key )
        {
            if(_resourceCollections.ContainsKey( key ))
            {
                return (LocalizedResourceCollection<T, TLocalization>)_resourceCollections[key];
            }
            else
                return CreateResourceSet<T, TLocalization>( key );
        }

        protected void SetResourceCollection<T, TLocalization>( string key, LocalizedResourceCollection<T, TLocalization> collection )
        {
            ( (ILocalizedResource)collection ).SupportedCultures = SupportedCultures;
            _resourceCollections[key] = collection;
        }

        protected virtual LocalizedResource<T, TLocalization> CreateResource<T, TLocalization>( string key )
        {
            return (LocalizedResource<T, TLocalization>)( _localizedResources[key] = new LocalizedResource<T, TLocalization>( SupportedCultures ) );
        }

        protected LocalizedResource<T, TResource> GetResource<T, TResource>( string key )
        {
            if( _localizedResources.ContainsKey( key ) )
            {
                return (LocalizedResource<T, TResource>)_localizedResources[key];
            }
            else
                return CreateResource<T, TResource>( key );
        }

        protected void SetResource<T, TResource>(string key, LocalizedResource<T, TResource> resource)
        {
            ((ILocalizedResource)resource).SupportedCultures = SupportedCultures;
            _localizedResources[key] = resource;
        }

        /// <summary>
        /// Order int.MaxValue places the culture list after any other members when the object is
        /// serialized.
        /// </summary>
        [DataMember(Order = int.MaxValue)]
        public int[] SupportedCultures
        {
            get { return _supportedCultures; }
            set
            {
                // The null branch covers deserialization, where field initializers and
                // constructors do not run. The dictionaries are therefore created here before the
                // list is stored.
                if( _resourceCollections != null )
                {
                    foreach (ILocalizedResource resource in _resourceCollections.Values) //to propagate cultures
                        resource.SupportedCultures = value;
                    foreach (ILocalizedResource resource in _localizedResources.Values) //to propagate cultures
                        resource.SupportedCultures = value;
                }
                else
                {
                    _resourceCollections = new Dictionary<string, object>();
                    _localizedResources = new Dictionary<string, object>();
                }

                // Stored after propagation. Each entry receives this same array instance, not a
                // copy, so later changes to its elements are seen everywhere.
                _supportedCultures = value;
            }
        }
    }
}
