/*
 * Base for schema entries that carry an ID, a name and an internal-type classification, all tied
 * to one SchemaManager. Persistence is routed through an ISchemaWriteContext: InsertSelf,
 * UpdateSelf and DeleteSelf pass the object itself to the context, and subclasses implement
 * SaveSelf to fill a row writer. WriteBasicSchemaInfo writes the shared columns. RepresentingRow
 * finds this object's DataRow in the manager's dataset, in the table named after
 * InstanceClassName.
 */
using System;
using System.Data;
using System.Diagnostics;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Definition of a SPS schema class.
    /// </summary>
    [DebuggerDisplay("Name={_name}")]
    public abstract class BasicSchemaClass : ISchemaClassTableMember
    {
        #region Private Members
        /// <summary>
        /// Read by IsInternalSchema, where only NotInternal and Staging count as not internal.
        /// </summary>
        private InternalType _isSchemaObject;
        private Guid _id;
        private string _name;
        private readonly SchemaManager _schemaManager;
        #endregion

        #region Public Members
        /// <summary>
        /// Gets the instance class name.
        /// </summary>
        public abstract string InstanceClassName { get; }
        #endregion

        #region Internal Members

        internal abstract void SaveSelf(ISchemaRowWriter writer);

        /// <summary>
        /// With this constructor, _id stays Guid.Empty and _name stays null until the internal
        /// setters assign them.
        /// </summary>
        internal BasicSchemaClass(SchemaManager schemaManager)
        {
            _schemaManager = schemaManager;
        }

        internal BasicSchemaClass(Guid id, string name, SchemaManager schemaManger)
            : this(schemaManger)
        {
            _id = id;
            _name = name;
        }

        internal virtual string SqlTableName
        {
            // By default the SQL table name equals InstanceClassName.
            get { return InstanceClassName; }
        }

        internal void InsertSelf(ISchemaWriteContext context) => context.Insert(this);

        internal void UpdateSelf(ISchemaWriteContext context) => context.Update(this);

        internal virtual void DeleteSelf(ISchemaWriteContext context) => context.Delete(this);

        internal virtual string NameSortCondition
        {
            get { return "Name"; }
        }

        internal virtual object[] NameSelectCondition
        {
            // Doubles each single quote so the name can sit inside a quoted filter literal, e.g.
            // a'b becomes a''b.
            get { return new object[] { _name.Replace("'", "''") }; }
        }

        /// <summary>
        /// Empty hook for subclasses that keep extra dataset state.
        /// </summary>
        internal virtual void SaveAdditionalDataSetState(SchemaDataSet schemaDataSet)
        {
        }

        internal virtual void SaveAdditionalInfo(ISchemaWriteContext context)
        {
        }

        internal virtual void WriteBasicSchemaInfo(ISchemaRowWriter writer)
        {
            // ID is written unconditionally, so every target table needs an ID column. Name and
            // IsSchemaObject are skipped when the table lacks them.
            writer.Write("ID", _id);
            if (writer.HasColumn("Name")) writer.Write("Name", _name);
            if (writer.HasColumn("IsSchemaObject")) writer.Write("IsSchemaObject", _isSchemaObject);
        }

        internal void UpdateWriter(ISchemaRowWriter writer, string columnName, object columnValue)
        {
            if (writer.HasColumn(columnName))
            {
                writer.Write(columnName, columnValue);
            }
            else
            {
                // Unlike WriteBasicSchemaInfo, a missing column here is an error rather than being
                // skipped.
                throw new SPSDataEngineException(typeof(BasicSchemaClass), "ColumnNotInInternalDataSet", columnName);
            }
        }

        internal SchemaManager SchemaManager => _schemaManager;

        /// <summary>
        /// Gets or sets if the object is an internal SPS schema class.
        /// </summary>
        public InternalType IsSchemaObject
        {
            get { return _isSchemaObject; }
            internal set
            {
                _isSchemaObject = value;
            }
        }
        internal bool MinimalSchema { get; set; }

        #endregion

        #region Public Interface

        /// <summary>
        /// Determines wether the object represents a standard class.
        /// </summary>
        public bool IsInternalSchema
        {
            get
            {
                // For example, NotInternal or Staging give false, and any other value gives true.
                return _isSchemaObject != InternalType.NotInternal && _isSchemaObject != InternalType.Staging;
            }
        }

        /// <summary>
        /// The explicit interface members expose ID and Name through ISchemaClassTableMember. ID
        /// goes through the public property, while Name reads the field directly.
        /// </summary>
        Guid ISchemaClassTableMember.ID => ID;

        string ISchemaClassTableMember.Name => _name;

        /// <summary>
        /// Gets or sets the identity of the object.
        /// </summary>
        public Guid ID
        {
            get { return _id; }
            internal set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Indicates if the instance has all necessary information.
        /// </summary>
        public bool IsFullyLoaded { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the schema class.
        /// </summary>
        public string Name
        {
            get { return _name; }
            internal set
            {
                _name = value;
            }
        }
        #endregion

        #region versioning

        public DateTime VersionTimeStamp
        {
            // Comes from the shared manager, so every object with the same manager reports the
            // same timestamp.
            get { return _schemaManager.CustomVersionDate; }
        }

        #endregion

        #region schema3

        internal DataRow RepresentingRow
        {
            get
            {
                SchemaDataSet schemaDataSet = _schemaManager.SchemaDataSet;
                // The result is null when no dataset is loaded or when it has no table named
                // InstanceClassName. It is also null when Rows.Find finds no row whose primary key
                // equals this ID. Rows.Find needs the table to have a primary key.
                if (schemaDataSet == null) return null;
                DataTable schemaTable = schemaDataSet.Tables[InstanceClassName];
                return schemaTable == null ? null : schemaTable.Rows.Find(_id);
            }
        }

        #endregion
    }
}
