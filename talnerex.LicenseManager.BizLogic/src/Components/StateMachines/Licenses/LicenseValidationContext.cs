/*
 * Collects license descriptors for one validation run, keyed by license object id, so each id maps
 * to a single LicenseDescriptor within a context. The constructor registers the root license.
 * Later calls to RegisterObject add more licenses or return existing ones. Each descriptor is
 * built with a reference back to this context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
    [ExcludeFromCodeCoverage]
    internal class LicenseValidationContext
    {
        private readonly LicenseDescriptor _license;
        private readonly LicenseRegistry _registry;

        public LicenseValidationContext(Guid licenseObjId)
        {
            // The registry must be created before RegisterObject is called on the next line, or
            // that call would hit a null field.
            _registry = new LicenseRegistry(this);
            _license = RegisterObject(licenseObjId);
        }

        public LicenseDescriptor RootLicense
        {
            get { return _license; }
        }

        /// <summary>
        /// Registering an id that is already known returns the same descriptor instance instead of
        /// creating another.
        /// </summary>
        public LicenseDescriptor RegisterObject(Guid licenseObjId)
        {
            return _registry.RegisterObject(licenseObjId);
        }

        public LicenseDescriptor[] GetObjects()
        {
            return _registry.GetAllObjects();
        }

        private class LicenseRegistry
        {
            private readonly LicenseValidationContext _context;
            private readonly Dictionary<Guid, LicenseDescriptor> _registry = new Dictionary<Guid, LicenseDescriptor>();

            public LicenseRegistry(LicenseValidationContext context)
            {
                _context = context;
            }

            private LicenseValidationContext Context
            {
                get { return _context; }
            }

            public LicenseDescriptor RegisterObject(Guid licenseObjId)
            {
                // Duplicate ids are ignored, so a second call with the same id neither throws nor
                // replaces the stored descriptor.
                if (!_registry.ContainsKey(licenseObjId))
                {
                    _registry.Add(licenseObjId,
                        new LicenseDescriptor(Context, licenseObjId));
                }

                return _registry[licenseObjId];
            }

            public LicenseDescriptor[] GetAllObjects()
            {
                // Returns a new array copy of all descriptors, the root included. Changing the
                // array does not alter the registry.
                var items = new LicenseDescriptor[_registry.Count];
                _registry.Values
                    .CopyTo(items, 0);
                return items;
            }
        }
    }
}
