/*
 * Holds the per-culture localizations of one resource as an ordered list. It keeps the supported
 * culture list behind an explicit ILocalizedResource implementation, visible only through that
 * interface.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// This class has no DataContract attribute, so as a Collection it serializes as a plain list
    /// of its items. The culture array travels through the owning object's SupportedCultures member
    /// instead.
    /// </summary>
    public class ResourceLocalizationCollection<TResource> : Collection<ResourceLocalization<TResource>>, ILocalizedResource
    {
        private int[] _supportedCultures;

        /// <summary>
        /// The parameterless constructor starts with an empty culture array rather than null.
        /// </summary>
        public ResourceLocalizationCollection()
        {
            ( this as ILocalizedResource ).SupportedCultures = new int[0];
        }

        public ResourceLocalizationCollection( int[] supportedCultures )
        {
            ( this as ILocalizedResource ).SupportedCultures = supportedCultures;
        }

        protected override void InsertItem( int index, ResourceLocalization<TResource> item )
        {
            base.InsertItem( index, item );
        }

        int[] ILocalizedResource.SupportedCultures
        {
            get { return _supportedCultures; }
            set
            {
                _supportedCultures = value;
            }
        }

        /// <summary>
        /// Items added through base.Add still pass through InsertItem. A null resources argument
        /// throws from the foreach loop.
        /// </summary>
        public void AddRange( IEnumerable<ResourceLocalization<TResource>> resources )
        {
            foreach( var res in resources )
                base.Add( res );
        }
    }
}
