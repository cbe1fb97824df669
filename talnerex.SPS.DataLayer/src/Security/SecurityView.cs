/*
 * Holds one security view as read from or written to the view table: its row ID, its name, its
 * deny flag and the attributes it covers.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Security
{
    internal class SecurityView
    {
        private bool _deny;

        private string _name;

        private Guid _id;

        /// <summary>
        /// Keyed by schema attribute ID; it is created empty and exposed directly, so callers fill
        /// it in place.
        /// </summary>
        private readonly Dictionary<Guid, SecurityAttribute> _coversAttribute;

        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        internal SecurityView()
        {
            this._coversAttribute = new Dictionary<Guid, SecurityAttribute>();
        }

        internal Dictionary<Guid, SecurityAttribute> CoversAttribute => _coversAttribute;

        public bool Deny
        {
            get => _deny;
            set => _deny = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }
    }
}
