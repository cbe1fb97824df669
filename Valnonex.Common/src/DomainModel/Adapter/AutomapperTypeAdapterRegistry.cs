/*
 * Holds one AutoMapper configuration built from a growing set of profiles and exposes the mapper
 * created from it. RegisterProfile adds a profile under a lock and rebuilds both the configuration
 * and the mapper. Mapper and TypeExists therefore see a new map only after that rebuild has
 * replaced the fields.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using AutoMapper.Configuration;

namespace Valnonex.Common.DomainModel.Adapter
{
    public static class AutomapperTypeAdapterRegistry
    {
        #region properties

        private static MapperConfiguration _config;
        private static IMapper _mapper;
        #endregion

        #region ctor
        private static readonly object LockObj = new object();
        /// <summary>
        /// ConfigExpression and RegisteredProfiles are set by their field initializers, which run
        /// before this body even though they are declared later.
        /// </summary>
        static AutomapperTypeAdapterRegistry()
        {
            _config = new MapperConfiguration(ConfigExpression);

            _mapper = _config.CreateMapper();
        }
        #endregion

        #region methods
        public static void RegisterProfile(Profile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            lock (LockObj)
            {
                var profileName = profile.GetType().FullName;
                // Profiles are identified by the type's full name, so a second instance of the
                // same profile type is ignored.
                if (!RegisteredProfiles.Contains(profileName))
                {
                    ConfigExpression.AddProfile(profile);
                    RegisteredProfiles.Add(profileName);
                    _config = new MapperConfiguration(ConfigExpression);
                    _mapper = _config.CreateMapper();
                }
            }
        }

        public static bool TypeExists<TSource, TDestination>()
        {
            return _config.FindTypeMapFor<TSource, TDestination>() != null;
        }
        #endregion

        public static IMapper Mapper => _mapper;
        private static readonly MapperConfigurationExpression ConfigExpression = new MapperConfigurationExpression();
        private static readonly HashSet<string> RegisteredProfiles = new HashSet<string>();
    }
}
