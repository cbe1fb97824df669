using System;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Represents a real rule for a data table, for example autosetdecision, etc...
    /// </summary>
    internal class SchemaDataTableRule : BasicSchemaClass
    {
        /// <summary>
        /// The guid of this schema class.
        /// </summary>
        public static readonly Guid ClassGuid = new Guid("{949ea4a7-9d74-4321-aa81-737fb2813e3e}");

        /// <summary>
        /// The guid of the name attribute of this schema class.
        /// </summary>
        public static readonly Guid AttributeNameGuid = new Guid("{6fe6dcf0-55a3-4e55-a45c-a5bd569c563e}");

        /// <summary>
        /// The guid of the dbname attribute of this schema class.
        /// </summary>
        public static readonly Guid AttributeDbNameGuid = new Guid("{ea12c28c-65f4-4b13-aa24-393f07ea4871}");

        /// <summary>
        /// The guid of the rule type attribute of this schema class.
        /// </summary>
        public static readonly Guid AttributeRuleTypeGuid = new Guid("{b9ae9d2a-c1d1-4ae6-8af7-cc023a8cbf00}");

        /// <summary>
        /// The guid of the schema rule type attribute of this schema class.
        /// </summary>
        public static readonly Guid AttributeSchemaRuleTypeGuid = new Guid("{53d2dc6a-5ea7-4b46-9b9a-575762d079e7}");


        /// <summary>
        /// The guid of the relation to object type.
        /// </summary>
        public static readonly Guid RelationToObjectType = new Guid("{c8eeb661-65af-4cbb-a785-266c110068a8}");

        /// <summary>
        /// The guid of the relation to datatable.
        /// </summary>
        public static readonly Guid RelationToDataTableGuid = new Guid("{857e1293-808c-40ed-a11e-0f5a3afa463d}");

        /// <summary>
        /// The guid of the relation to dataattribute.
        /// </summary>
        public static readonly Guid RelationToDataAttributeGuid = new Guid("{8F9845BF-B94E-4430-857D-309D455C9BB3}");

        /// <summary>
        /// The class name of this schema class.
        /// </summary>
        public const string ClassName = "SchemaDataTableRule";

        /// <summary>
        /// The primary table for this schema class.
        /// </summary>
        private const string PrimaryTable = "SchemaDataTableRule";

        /// <summary>
        /// The rule type.
        /// </summary>
        private RuleType _ruleType;

        /// <summary>
        /// Rule target for the usage of this datatable rule.
        /// </summary>
        private SchemaRuleTarget _schemaRuleTarget;

        /// <summary>
        /// The datatable this datatablerule is associated with.
        /// </summary>
        private SchemaDataTable _belongsToDataTable;

        /// <summary>
        /// The dataattribute this datatablerule is associated with.
        /// </summary>
        private SchemaDataAttribute _belongsToDataAttribute;

        /// <summary>
        /// The objecttype this datatablerule is associated with.
        /// </summary>
        private ObjectType _usedInObjectType;

        /// <summary>
        /// The name of the object in this data table.
        /// </summary>
        private string _dbName;

        /// <summary>
        /// Creates a new instance of a SchemaDataTableRule.
        /// </summary>
        /// <param name="id">The id of the new data table rule.</param>
        /// <param name="name">The name of the new data table rule. 
        /// For example "AutoSetDecision".</param>
        /// <param name="dbName">The name of the element in this table.</param>
        /// <param name="belongsToDataTable">The data table this new data table rule is associated with.</param>
        /// <param name="belongsToDataAttribute">Sets the optional data attribute, this data table rule is associated with.</param>
        /// <param name="objectType">Sets the optional object type, this data table rule is associated with.</param>
        /// <param name="ruleType">The rule type for this new data table rule.</param>
        /// <param name="schemaRuleTarget">The rule target for this new data table rule.</param>
        /// <param name="context">The context of this call.</param>
        /// <param name="schemaManager">The schema manager for this instance to use.</param>
        /// <returns>A new data table rule instance.</returns>
        public static SchemaDataTableRule CreateNewDataTableRule(
            Guid id,
            string name,
            string dbName,
            SchemaDataTable belongsToDataTable,
            SchemaDataAttribute belongsToDataAttribute,
            ObjectType objectType,
            RuleType ruleType,
            SchemaRuleTarget schemaRuleTarget,
            ISchemaWriteContext context,
            SchemaManager schemaManager)
        {
            // The constructor already registers the rule with its table and, if given, its
            // attribute before the store insert below.
            var instance = new SchemaDataTableRule(
                id,
                name,
                dbName,
                belongsToDataTable,
                belongsToDataAttribute,
                ruleType,
                schemaRuleTarget,
                schemaManager);

            // Rules created through this factory are always marked Internal, whatever the caller
            // intends.
            instance.IsSchemaObject = InternalType.Internal;
            // The object type is optional and is set after construction because the constructor
            // has no parameter for it; it must be set before InsertSelf so the insert writes it.
            instance.UsedInObjectType = objectType;
            // Inserting last means every field written by SaveSelf, including the object type, is
            // already set.
            instance.InsertSelf(context);
            return instance;
        }

        /// <summary>
        /// Initializes a new instance of a SchemaDataTableRule.
        /// </summary>
        /// <param name="id">The id of the new data table rule.</param>
        /// <param name="name">The name of the new data table rule. 
        /// For example "AutoSetDecision".</param>
        /// <param name="dbName">Sets the name of the field or table value which applies to this rule.</param>
        /// <param name="belongsToDataTable">The data table this new data table rule is associated with.</param>
        /// <param name="belongsToDataAttribute">Sets the optional data attribute, this data table rule is associated with.</param>
        /// <param name="ruleType">The rule type for this new data table rule.</param>
        /// <param name="schemaRuleTarget">The rule target for this new data table rule.</param>
        /// <param name="schemaManager">The schema manager for this instance to use.</param>
        public SchemaDataTableRule(Guid id,
                                   string name,
                                   string dbName,
                                   SchemaDataTable belongsToDataTable,
                                   SchemaDataAttribute belongsToDataAttribute,
                                   RuleType ruleType,
                                   SchemaRuleTarget schemaRuleTarget, 
                                   SchemaManager schemaManager) 
            : base(id, name, schemaManager)
        {
            _dbName = dbName;
            _ruleType = ruleType;
            _schemaRuleTarget = schemaRuleTarget;
            _belongsToDataTable = belongsToDataTable;
            _belongsToDataAttribute = belongsToDataAttribute;
            // The data attribute is optional, so the rule is added to the attribute's rule table
            // only when one is given.
            if (_belongsToDataAttribute != null)
            {
                // TryAdd leaves an existing entry in place, so a second rule with the same ID does
                // not replace the first in the attribute's table.
                _belongsToDataAttribute.DataTableRules.TryAdd(ID, this);
            }
            // The data table is required; a null table makes the constructor throw after the
            // fields have been set.
            _belongsToDataTable.DataTableRules.TryAdd(ID, this);
        }

        /// <summary>
        /// Initializes a new instance of the SchemaDataTableRule class.
        /// </summary>
        /// <param name="schemaManager">
        /// The schema manager for this instance to use.
        /// </param>
        public SchemaDataTableRule(SchemaManager schemaManager) 
            : base(schemaManager)
        {
        }

        /// <summary>
        /// Writes the instance to the given SchemaRowWriter.
        /// </summary>
        /// <param name="writer">
        /// The writer to write the instance to.
        /// </param>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            // The data table ID is always written, while the attribute and object type columns are
            // written only when those references are set.
            UpdateWriter(writer, "BelongsToDataTable", _belongsToDataTable.ID);
            if (_belongsToDataAttribute != null)
            {
                UpdateWriter(writer, "BelongsToDataAttribute", _belongsToDataAttribute.ID);
            }
            if (_usedInObjectType != null)
            {
                UpdateWriter(writer, "BelongsToObjectType", _usedInObjectType.ID);
            }
            // Rule type and rule target are stored as their integer values, so reordering or
            // renumbering those enums changes how saved rows are read back.
            UpdateWriter(writer, "RuleType", (int)_ruleType);
            UpdateWriter(writer, "SchemaRuleType", (int)_schemaRuleTarget);
            UpdateWriter(writer, "DbName", _dbName);
        }

        /// <summary>
        /// Delete the data table rule.
        /// </summary>
        /// <param name="context">
        /// The context of this call.
        /// </param>
        internal override void DeleteSelf(ISchemaWriteContext context)
        {
            // The stored row is deleted first, then the rule is removed from the in-memory rule
            // tables of its table and, if set, its attribute.
            base.DeleteSelf(context);
            SchemaDataTableRule dataTableRule;
            // TryRemove ignores a rule that is already gone, so deleting twice does not fail in
            // memory.
            _belongsToDataTable.DataTableRules.TryRemove(ID, out dataTableRule);
            if (_belongsToDataAttribute != null)
            {
                _belongsToDataAttribute.DataTableRules.TryRemove(ID, out dataTableRule);
            }
        }

        /// <summary>
        /// Gets the name of the instance class in SPS environment.
        /// </summary>
        /// <value>
        /// The name of the instance class in SPS environment.
        /// </value>
        public override string InstanceClassName
        {
            get
            {
                return ClassName;
            }
        }

        /// <summary>
        /// Gets the data table this ddata table rule is associated with.
        /// </summary>
        /// <value>
        /// The data table this ddata table rule is associated with.
        /// </value>
        public SchemaDataTable BelongsToDataTable
        {
            get { return _belongsToDataTable; }
            // The setter only replaces the reference and does not move the rule between the old
            // and new table's rule tables.
            internal set { _belongsToDataTable = value; }
        }

        /// <summary>
        /// Gets the data attribute this ddata table rule is associated with.
        /// </summary>
        /// <value>
        /// The data attribute this ddata table rule is associated with.
        /// </value>
        public SchemaDataAttribute BelongsToDataAttribute
        {
            get { return _belongsToDataAttribute; }
            // Like the table setter, this does not update either attribute's rule table.
            internal set { _belongsToDataAttribute = value; }
        }

        /// <summary>
        /// Used during build procedure only
        /// </summary>
        public Guid? BelongsToDataTableId { get; set; }

        /// <summary>
        /// Used during build procedure only
        /// </summary>
        public Guid? BelongsToDataAttributeId { get; set; }

        /// <summary>
        /// Used during build procedure only
        /// </summary>
        public Guid? BelongsToObjectTypeId { get; set; }

        /// <summary>
        /// Gets the ObjectType in which this rule applies (instead of a shared table).
        /// </summary>
        public ObjectType UsedInObjectType
        {
            get { return _usedInObjectType; }
            // Only the reference changes here; the stored row keeps its old object type until the
            // rule is saved again.
            internal set { _usedInObjectType = value; }
        }

        /// <summary>
        /// Gets the RuleType.
        /// </summary>
        /// <value>The RuleType.</value>
        public RuleType RuleType
        {
            get
            { return _ruleType; }
            internal set
            { _ruleType = value; }
        }

        /// <summary>
        /// Gets the SchemaRuleTarget.
        /// </summary>
        /// <value>The SchemaRuleTarget.</value>
        public SchemaRuleTarget SchemaRuleTarget
        {
            get
            { return _schemaRuleTarget; }
            internal set
            { _schemaRuleTarget = value; }
        }

        /// <summary>
        /// Gets the name of the element in this table.
        /// </summary>
        /// <value>
        /// The name of the element in this table.
        /// </value>
        public string DbName
        {
            get { return _dbName; }
            internal set { _dbName = value; }
        }
    }
}
