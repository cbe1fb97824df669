namespace talnerex.SPS.DataLayer.Schema
{
    using System;
    using System.Data;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Security;

    /// <summary>
    /// SPSSecurityTypeGroup class used at the client side to represent SystemSecurityTypeGroups.
    /// </summary>
    public class SPSSecurityTypeGroup : ISPSBase
    {
        #region fields

        /// <summary>
        ///   secrutiy type name
        /// </summary>
        private readonly string _name;

        /// <summary>
        ///   internal security type id
        /// </summary>
        private readonly Guid _id;

        /// <summary>
        /// The reference trough the whole program of the innner schema.
        /// </summary>
        private SchemaManager _manager;

        /// <summary>
        /// The references to the schema builder.
        /// </summary>
        private SchemaBuilder _builder;

        /// <summary>
        /// the data row for the securty type group item
        /// </summary>
        private DataRow _dataRow;

        /// <summary>
        /// Contains all security types assigned to this type group
        /// </summary>
        private readonly SPSSecurityTypeMemberCollection _spsSecurityTypeMemberCollection;

        #endregion

        #region constructor
        /// <summary>
        /// Creates a new SPSSecurityTypeGroup
        /// </summary>
        /// <param name="id">Id of SPSSecurityTypeGroup</param>
        /// <param name="name">Name of SPSSecurityTypeGroup</param>
        public SPSSecurityTypeGroup(Guid id, string name)
        {
            // Every name is validated here, because this public constructor has no internal
            // variant.
            if (!SchemaBuilder.IsValidName(name))
            {
                throw new SPSSchemaBuilderException(typeof(SPSSecurityTypeGroup), "InvalidSchemaEntityName", name);
            }
            this._name = name;
            this._id = id;
            // A new group has no manager or builder yet, so its member collection starts without
            // them.
            this._spsSecurityTypeMemberCollection = new SPSSecurityTypeMemberCollection(null, null, this);
        }

        /// <summary>
        ///   Internal SPSSecurityTypeGroup constructor
        /// </summary>
        /// <param name = "securityTypeGroupRow">Internal schema security type group.</param>
        /// <param name = "builder">SchemaBuilder.</param>
        /// <param name = "manager">Schema manager.</param>
        internal SPSSecurityTypeGroup(DataRow securityTypeGroupRow, SchemaBuilder builder, SchemaManager manager)
        {
            this._manager = manager;
            this._builder = builder;
            // The row must contain a non-null Guid in "ID", otherwise the cast throws; a Name that
            // is not a string becomes null.
            this._id = (Guid)securityTypeGroupRow["ID"];
            this._name = securityTypeGroupRow["Name"] as string;
            this._dataRow = securityTypeGroupRow;
            _spsSecurityTypeMemberCollection = new SPSSecurityTypeMemberCollection(manager, builder, this);

            // Member rows are child rows reached through the relation named after the security
            // type group class with the ".Member" suffix.
            foreach (DataRow schemaObjectSecurityTypeMemberRow in securityTypeGroupRow.GetChildRows(SecurityConstants.SecurityTypeGroupClassName + ".Member"))
            {
                // Members whose type is not in the builder are skipped silently.
                if (builder.Types.ContainsKey((Guid)schemaObjectSecurityTypeMemberRow["SecurityGroup"]))
                {
                    // Fills the collection directly when loading, so the collection's add logic is
                    // not run for existing rows.
                    _spsSecurityTypeMemberCollection.AddOnlyToCollection(builder.Types[(Guid)schemaObjectSecurityTypeMemberRow["SecurityGroup"]]);
                }
            }
        }
        #endregion

        #region public properties
        /// <summary>
        ///   Name of SPSSecurityTypeGroup
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        ///   Id of SPSSecurityTypeGroup
        /// </summary>
        public Guid ID
        {
            get
            {
                return this._id;
            }
        }

        /// <summary>
        /// Gets the security type member collection.
        /// </summary>
        public SPSSecurityTypeMemberCollection SPSSecurityTypeMemberCollection
        {
            get
            {
                return this._spsSecurityTypeMemberCollection;
            }
        }
        #endregion

        #region internal properties
        /// <summary>
        ///   row of the assiciated data table
        /// </summary>
        internal DataRow DataRow
        {
            get
            {
                return this._dataRow;
            }

            set
            {
                this._dataRow = value;
            }
        }

        /// <summary>
        /// The reference trough the whole program of the innner schema.
        /// </summary>
        internal SchemaManager Manager
        {
            get
            {
                return this._manager;
            }

            set
            {
                this._manager = value;
            }
        }

        /// <summary>
        /// The references to the schema builder.
        /// </summary>
        internal SchemaBuilder Builder
        {
            get
            {
                return this._builder;
            }

            set
            {
                this._builder = value;
            }
        }
        #endregion
    }
}
