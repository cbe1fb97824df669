/*
 * Holds one schema's security definition in memory: the secured base class id, attributes and
 * views keyed by id, and a data set. The schema counts as existing only while the base class id is
 * non-empty. Clear brings it back to that empty state but keeps the data set.
 */
namespace talnerex.SPS.DataLayer.Security
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using talnerex.SPS.DataLayer.Schema.Internal;

    /// <summary>
    /// The attribute-level security definition as read by <see cref="SecuritySchemaReader"/>: the
    /// secured base class, its security attributes, the security views and the data set they were
    /// read from.
    /// </summary>
    internal class SecuritySchema
    {
        private readonly SchemaManager _schemaManager;
        /// <summary>
        /// Keyed by attribute id; AddSecurityAttribute overwrites an existing entry, so each id
        /// holds at most one attribute.
        /// </summary>
        private readonly Dictionary<Guid, SecurityAttribute> _securityAttributes = new Dictionary<Guid, SecurityAttribute>();
        private readonly Dictionary<Guid, SecurityView> _securityViews = new Dictionary<Guid, SecurityView>();

        internal SecuritySchema(SchemaManager schemaManager)
        {
            _schemaManager = schemaManager;
            // Starts with an empty data set, so readers of SecurityDataSet get a non-null set
            // until another is assigned; Clear does not reset it.
            SecurityDataSet = new DataSet();
        }

        internal DataSet SecurityDataSet { get; set; }

        internal Guid SecurityBaseClassId { get; set; }

        /// <summary>
        /// A schema exists once a base class is set.
        /// </summary>
        internal bool Exists => SecurityBaseClassId != Guid.Empty;

        /// <summary>
        /// A live view of the dictionary's values, so later additions and Clear show up in it;
        /// changing the dictionary while enumerating this view throws.
        /// </summary>
        internal ICollection<SecurityAttribute> SecurityAttributes => _securityAttributes.Values;

        /// <summary>
        /// The dictionary itself is handed out, so callers add and remove views directly.
        /// </summary>
        internal Dictionary<Guid, SecurityView> SecurityViews => _securityViews;

        internal void AddSecurityAttribute(Guid attributeId, SecurityAttribute securityAttribute)
        {
            _securityAttributes[attributeId] = securityAttribute;
        }

        internal bool ContainsSecurityAttribute(Guid attributeId) => _securityAttributes.ContainsKey(attributeId);

        internal SecurityAttribute GetSecurityAttribute(Guid attributeId)
        {
            SecurityAttribute securityAttribute;
            // An unknown id gives null instead of throwing.
            return _securityAttributes.TryGetValue(attributeId, out securityAttribute) ? securityAttribute : null;
        }

        internal SecurityAttribute FindAttributeByName(string name)
        {
            return _securityAttributes.Values.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.InvariantCultureIgnoreCase));
        }

        internal void Clear()
        {
            _securityAttributes.Clear();
            _securityViews.Clear();
            // Resetting the id makes Exists false, which SecurityManager reads as security not
            // being in force.
            SecurityBaseClassId = Guid.Empty;
        }
    }
}
