/*
 * Wraps an entity together with its per-culture localizations. It exposes the supported culture
 * list through ILocalizedResource but stores that list in the localization collection itself.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class LocalizedResource<T, TResource> : ILocalizedResource
    {
        /// <summary>
        /// The collection starts empty but already knows the supported cultures at creation.
        /// </summary>
        internal LocalizedResource( int[] supportedCultures )
        {
            ResourceLocalizations = new ResourceLocalizationCollection<TResource>( supportedCultures );
        }

        [DataMember]
        public T Entity { get; set; }

        /// <summary>
        /// Orders 10 and 20 place the collection before the cultures when the object is serialized.
        /// The cultures setter still creates the collection if none has been set yet.
        /// </summary>
        [DataMember( Order = 10 )]
        public ResourceLocalizationCollection<TResource> ResourceLocalizations { get; set; }

        [DataMember( Order = 20 )]
        int[] ILocalizedResource.SupportedCultures
        {
            get { return ( (ILocalizedResource)ResourceLocalizations ).SupportedCultures; }
            set
            {
                // Passes the value on to the collection, creating the collection if it is missing.
                if( ResourceLocalizations == null )
                    ResourceLocalizations = new ResourceLocalizationCollection<TResource>( value );
                else
                    ( (ILocalizedResource)ResourceLocalizations ).SupportedCultures = value;
            }
        }
    }
}
