using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Valnonex.Common;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Persistence;
using static talnerex.SPS.DataLayer.Persistence.Connector.DataCommand;
using talnerex.SPS.DataLayer.Transaction;
using System.ComponentModel;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// An instance of an class.
    /// </summary>
    [TypeConverter(typeof(SPSDataBaseConverter))]
    [Serializable]
    public class SPSFragment : SPSDataRelationBase, ISerializable
    {
        #region static Methods and Constructors

        /// <summary>
        /// ctor
        /// </summary>
        public SPSFragment()
        {
        }


        /// <summary>
        /// CTOR used by the engine.
        /// </summary>
        /// <param name="value">The SPSDataString. See Base for more info.</param>
        internal SPSFragment(string value) : base(value)
        {
        }


        /// <summary>
        /// Serialization ctor
        /// </summary>
        /// <param Name="info">In.</param>
        /// <param Name="context">In.</param>
        private SPSFragment(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region object-level Members, Methods, and Constructors


        #region object-level Fields

        /// <summary>
        /// Filled from BaseClass.Name on first read and never reset, so the name stays fixed for
        /// the life of the instance.
        /// </summary>
        private string _className;

        private ObjectClass _basedOnClass;
        /// <summary>
        /// Only a found type is cached. While no type is found, each read of ObjectType repeats the
        /// whole lookup, including the database query.
        /// </summary>
        private ObjectType _objectType;

        #endregion

        #region object-level Properties

        /// <summary>
        /// Id of the datatype for the new fragment. <br></br>
        /// This kind of makes no sense, but I'll leave it here <br></br>
        /// just in case.
        /// </summary>
        public override Guid TypeID
        {
            get
            {
                // Guid.Empty whenever ObjectType resolves to nothing.
                if (ObjectType != null) return ObjectType.ID;
                else return Guid.Empty;
            }
        }


        /// <summary>
        /// In case we do need to update this SPSFragment, we make sure all <br></br>
        /// tables are updated. <br></br>
        /// </summary>
        ///<exception cref="SPSDataEngineException">Gets thrown by the ObjectClasses Property.</exception>
        internal override void AddTablesToBuilderForChange(UpdateCommandBuilder builder)
        {
            // Every table in the data set is visited, but only tables that GetTableType marks as
            // Update get instructions. All others are left out of the update.
            foreach (DataTable table in this.BaseDataSet.Tables)
            {
                ObjectClass tableClass = DataItemPropertyHelper.GetTableClass(table, BaseClass.SchemaManager);

                DataItemPropertyHelper.TableType tableType = DataItemPropertyHelper.GetTableType(table);

                if (tableType == DataItemPropertyHelper.TableType.Update)
                {
                    // Only the table of this fragment's own language class gets a pre/post check
                    // and an instance expression. That check is CheckPreWrite unless the fragment is
                    // unsecured. Every other table gets NoCheck with no expression.
                    if (tableClass.ClassType == ObjectClassType.LanguageClass && BaseClass.ID == tableClass.ID)
                        builder.AddTableInstructions(table, AttributeSecurity.Check, TypeID, (IsSecured == IsSecured.Unsecured ? PrePostSecurity.NoCheck : PrePostSecurity.CheckPreWrite), this.GetInstanceBaseExpression(this.BaseClass));
                    else
                        builder.AddTableInstructions(table, AttributeSecurity.Check, TypeID, PrePostSecurity.NoCheck, null);
                }
            }
        }

        internal override ObjectClass BaseClass
        {
            get
            {
                // Resolved once through the schema context stored on the data set rather than the
                // current one, so the class id stays valid for that context.
                if (_basedOnClass == null)
                {
                    SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(this.SchemaContext);
                    Guid fragmentClassId = this.ClassID;
                    // An unknown class id throws instead of caching null, so every later read
                    // throws again.
                    if (!schemaManager.ContainsClass(fragmentClassId))
                    {
                        throw new SPSDataEngineException(typeof(SPSFragment), "FragmentIDInvalid", fragmentClassId);
                    }
                    _basedOnClass = schemaManager.GetClass(fragmentClassId);
                }
                return _basedOnClass;
            }
        }
                        
        /// <summary>
        /// A fragment has exactly one base class, so this is always a fresh one-entry list.
        /// </summary>
        internal override IList<ObjectClass> ContainedBaseClasses => new List<ObjectClass> { BaseClass };


        internal override DataTable MasterTable => FragmentTable;

        internal override string GetInstanceAsql(ObjectClass forClass)
        {
            return "ID='" + this.GetGuidValue("ID").ToString() + "'";
        }

        /// <summary>
        /// The dataType this fragment is of. Only for datatypes.
        /// </summary>
        internal override ObjectType ObjectType
        {
            // Lookup order: the expression type, then the TypeID field for a common class schema,
            // then a custom class's defined type, then the used-in-type columns, then the
            // database. The first non-empty id wins.
            get
            {
                //we already did it, so return the datatype we got
                if (_objectType != null)
                    return _objectType;

                //the object type is records in the expression type table
                Guid objectTypeId = this.GetGuidValue("Expression-TypeID");

                // Type fields on the fragment itself are read only when no expression type is set.
                if (objectTypeId == Guid.Empty)
                {
                    //no expression is unsecure, so the datatype could be specified by <br></br>
                    //the TypeID field in the fragment (for a DataTypeClass for example).
                    //But we only take it if we don't want to use a SecurableInheritanceClass
                    if (BaseClass.HasCommonClassSchema)
                        objectTypeId = this.GetGuidValue("TypeID");

                    //could also be a custom type
                    else if (BaseClass.ClassType == ObjectClassType.CustomTypeClass &&
                             BaseClass.DefinedObjectType != null)
                        objectTypeId = BaseClass.DefinedObjectType.ID;

                    else
                    {
                        //maybe there is a value for this SecurableInheritanceClass
                        foreach (ObjectType curType in BaseClass.UsedInTypeTable)
                        {
                            // The first type in UsedInTypeTable order with a filled column wins.
                            // Later types are not checked.
                            if (this.GetGuidValue(curType.GetUsedInTypeColumnName(BaseClass)) != Guid.Empty)
                            {
                                objectTypeId = curType.ID;
                                break;
                            }
                        }
                    }
                }

                //the value is not stored in the sps data fragment so
                // we have to look into the db
                if (objectTypeId == Guid.Empty)
                {
                    //value is not stored at us (effective) but occurs in database
                    Guid id = BaseClass.ClassType == ObjectClassType.LanguageClass ? this.GetGuidValue("Owner") : this.ID;

                    // For a language class, the row is looked up in the owning class, keyed by the
                    // Owner column instead of this fragment's ID.
                    ObjectClass classFormFragment = BaseClass.ClassType == ObjectClassType.LanguageClass ? SPSDataEngineSchemaReader.ObjectClasses[BaseClass.OwnerOfLanguageClassID] : BaseClass;

                    objectTypeId = GetTypeIdFromDb(classFormFragment, id);
                }

                //if we found a dataType, get the dataType from the SchemaManager
                if (objectTypeId != Guid.Empty)
                    _objectType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[objectTypeId];

                // Null when every step, including the database, yields no type id.
                return _objectType;
            }
        }

        /// <summary>
        /// Loads basic columns without security checks. A language class is queried through its
        /// owner class, filtered on CIValues.ID. Any other class is filtered on its own ID.
        /// </summary>
        internal static Guid GetTypeIdFromDb(ObjectClass baseClass, Guid id)
        {
            Guid objectClassId = baseClass.ClassType == ObjectClassType.LanguageClass ? baseClass.OwnerOfLanguageClassID : baseClass.ID;
            String where = baseClass.ClassType == ObjectClassType.LanguageClass ? String.Format("CIValues.ID='{0}'", id) : String.Format("ID='{0}'", id);
            FragmentRequestBase request = new FragmentRequestBase(objectClassId, ColumnSelectOption.Basic, "")
            {
                IsSecured = IsSecured.Unsecured,
                Where = where
            };

            request.Load();

            // Only the first row of the first result table is read. If that table has no rows or
            // no Expression-TypeID column, the result is Guid.Empty.
            return GetGuidValue("Expression-TypeID", request.DataSet.Tables[0]);
        }

        /// <summary>
        /// gets the object id of the object which will be protected by the <br></br>
        /// set expression of the fragment (e.g. the object whose object type is changed <br></br>
        /// with the fragment). 
        /// </summary>
        public override Guid ObjectID => this.GetGuidValue("Expression-ObjectID");

        public Guid ID => GetGuidValue("ID");

        /// <summary>
        /// The object id used for protection checks. <br></br>
        /// This is the same as the lngID except for languages.
        /// </summary>
        internal override Guid ProtectionId
        {
            get
            {
                // A language row with an owner is protected as its owning object. Without an Owner
                // value, it falls back to the base id.
                if (BaseClass.ClassType == ObjectClassType.LanguageClass && GetGuidValue("Owner") != Guid.Empty)
                    return GetGuidValue("Owner");
                else return base.ProtectionId;
            }
        }


        /// <summary>
        /// Reads the GUID value by the given columnname from the fragment table.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The Guid value from the current row of the Fragment Table</returns>
        protected Guid GetGuidValue(string columnName)
        {
            // Guid.Empty when the data set has no table named after the class.
            return FragmentTable != null ? GetGuidValue(columnName, FragmentTable) : Guid.Empty;
        }


        /// <summary>
        /// Gets the Guid Value.
        /// </summary>
        /// <param name="columnName">Name of column.</param>
        /// <param name="fragmentTable">The Table for us to get the value from.</param>
        private static Guid GetGuidValue(string columnName, DataTable fragmentTable)
        {
            // Stays Guid.Empty for a missing column, an empty table or a DBNull value.
            Guid tempGuid = Guid.Empty;

            if (fragmentTable.Columns.Contains(columnName) && fragmentTable.Rows.Count > 0)
            {
                // In ADO.NET, reading the Current version of a deleted row throws, so the Original
                // version is read instead.
                if (fragmentTable.Rows[0].RowState == DataRowState.Deleted)
                {
                    if (fragmentTable.Rows[0][columnName, DataRowVersion.Original] != DBNull.Value) tempGuid = (Guid) fragmentTable.Rows[0][columnName, DataRowVersion.Original];
                }
                else
                {
                    if (fragmentTable.Rows[0][columnName, DataRowVersion.Current] != DBNull.Value) tempGuid = (Guid) fragmentTable.Rows[0][columnName, DataRowVersion.Current];
                }
            }

            return tempGuid;
        }


        /// <summary>
        /// Readonly. Workaround until fixed in Everything.
        /// </summary>
        public DataSet FragmentDataSet => BaseDataSet;

        /// <summary>
        /// Returns the attribute of the fragment.
        /// </summary>
        /// <param name="attrib">The columnname.</param>
        /// <returns>The Attrib.</returns>
        /// <exception cref="ArgumentException">Thrown when the given attribute is not included in the Class of the fragment.</exception>
        public object this[string attrib]
        {
            // Always row 0. With no rows, Rows[0] throws, and it also throws for an unknown
            // column.
            get => FragmentTable.Rows[0][attrib];
            set => FragmentTable.Rows[0][attrib] = value;
        }

        /// <summary>
        /// Allows to check if the value of the passed attribute is NULL. This function <br></br>
        /// is intended for the internal purpose of the class instances to allow the comparing <br></br>
        /// of the conditions in the single security checks.<br></br>
        /// </summary>
        /// <param name="attrib">The attr.</param>
        /// <exception cref="ArgumentException">Thrown when the given attribute is not included in the Class of the fragment.</exception>
        public bool IsNull(string attrib)
        {
            return this.FragmentTable.Rows[0].IsNull(attrib);
        }

        /// <summary>
        /// Requires the class table to exist in the data set.
        /// </summary>
        public bool IsEmpty => FragmentTable.Rows.Count == 0;


        /// <summary>
        /// The FragmentTable of the BaseDataSet.
        /// </summary>
        public DataTable FragmentTable =>
            FragmentDataSet.Tables.Contains(ClassName) ? FragmentDataSet.Tables[ClassName] : null;

        /// <summary>
        /// ClassId.
        /// </summary>
        /// <returns>An Guid.</returns>
        public Guid ClassID => new Guid((string) FragmentDataSet.ExtendedProperties["DataSetContentGuid"]);


        #region Retrieval and Management of exact Class

        /// <summary>
        /// This is used to retrieve information about the SchemaContext for a bulk <br></br>
        /// operation. By returning the source context we guarantee that the Id <br></br>
        /// of the Class is still valid.
        /// </summary>
        internal override string SchemaContext => (string) FragmentDataSet.ExtendedProperties["DataSetSchemaContext"];


        /// <summary>
        /// Returns the schema context in which this fragment was created. This is <br></br>
        /// used when transfering an object from one base to another, where the schema <br></br>
        /// in either of those bases doesn't have to match, because only one got <br></br>
        /// upgraded. But, we need the same schema context to find the base class in <br></br>
        /// the machines schema.
        /// </summary>
        internal override ArchiveContext SchemaContextArchive =>
            (ArchiveContext) FragmentDataSet.ExtendedProperties["DataSetArchiveContext"];


        /// <summary>
        /// Return the name of the Fragment.
        /// </summary>
        public string ClassName
        {
            // Depends on BaseClass, which needs the DataSetContentGuid and DataSetSchemaContext
            // extended properties. FragmentTable needs both as well.
            get
            {
                if (this._className == null)
                {
                    this._className = this.BaseClass.Name;
                }
                return _className;
            }
        }

        #endregion

        public object GetAttribute(string attributeName)
        {
            // Each attempt opens its own scope. Complete is reached only after the read returns,
            // so a failed attempt leaves its scope uncompleted before the retry.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (SPSTransactionScope scope = new SPSTransactionScope())
                {
                    object value = GetAttribute(attributeName, SPSTransaction.Current);
                    scope.Complete();
                    return value;
                }
            });
        }

        public object GetAttribute(string attributeName, SPSTransaction spsTransaction)
        {
            // Reads from the database using the row's ID and the class name, not from the local
            // row. Returns null unless the table holds exactly one row.
            if (FragmentTable.Rows.Count == 1)
                return GetField(ClassName, attributeName, (Guid) FragmentTable.Rows[0]["ID"], spsTransaction);
            return null;
        }

        #endregion

        #endregion

    }
}
