/*
 * Holds localized resources together with one array of supported cultures. Setting that array
 * through ILocalizedResource hands the same array on to every item already in the collection.
 */
using System.Collections.ObjectModel;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// Collection of localized resources that share the supported cultures of the set holding it.
    /// </summary>
    public class LocalizedResourceCollection<T, TLocalization> : Collection<LocalizedResource<T, TLocalization>>, ILocalizedResource
    {
        private int[] _supportedCultures;

        /// <summary>
        /// After this constructor the property reads as an empty array, not null, until it is set.
        /// </summary>
        public LocalizedResourceCollection()
        {
            ( this as ILocalizedResource ).SupportedCultures = new int[0];
        }

        public LocalizedResourceCollection( int[] supportedCultures )
        {
            ( this as ILocalizedResource ).SupportedCultures = supportedCultures;
        }

        /// <summary>
        /// The property is an explicit interface member, so callers need an ILocalizedResource
        /// reference, which is why the constructors cast this.
        /// </summary>
        int[] ILocalizedResource.SupportedCultures
        {
            get { return _supportedCultures; }
            set
            {
                // Only items present at this moment receive the array, and all of them share the
                // same instance; items added later keep whatever cultures they had.
                foreach( ILocalizedResource resource in this ) //to propagate cultures
                    resource.SupportedCultures = value;
                _supportedCultures = value;
            }
        }
    }
}
