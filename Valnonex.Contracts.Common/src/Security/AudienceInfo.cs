/*
 * The audience of an object: flags plus Guid arrays of roles, users, org units, locations,
 * audiences it inherits from, and related objects. The SchemaRelation names tie each array to a
 * schema class.
 */
using System;

namespace Valnonex.Contracts.Common.Security
{
    public class AudienceInfo
    {
        public Guid Id { get; set; }
        public bool Ambiguous { get; set; }
        public bool Unrestricted { get; set; }
        public bool Configured { get; set; }
        public bool StrictAdminControl { get; set; }

        /// <summary>
        /// Each array starts empty rather than null, so a fresh instance can be enumerated without
        /// null checks.
        /// </summary>
        [SchemaRelation(Name = "SPSSecurityClassRole")]
        public Guid[] Roles { get; set; } = new Guid[0];

        [SchemaRelation(Name = "SPSUserClassBase")]
        public Guid[] Users { get; set; } = new Guid[0];

        [SchemaRelation(Name = "SPSOrgUnitClassBase")]
        public Guid[] OrgUnits { get; set; } = new Guid[0];

        [SchemaRelation(Name = "SPSLocationClassBase")]
        public Guid[] Locations { get; set; } = new Guid[0];

        [SchemaRelation(Name = "PDRAudienceClass")]
        public Guid[] InheritedFrom { get; set; } = new Guid[0];

        // By default, no related objects.
        public Guid[] RelatedObjects { get; set; } = new Guid[0];

        public bool ConsiderRelated { get; set; }
    }
}
