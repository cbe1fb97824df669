/*
 * Keeps the import flags of one staging type, its classes and its attributes in memory and stores
 * them as rows of one schema class. Load reads every stored row and sorts it into the type field
 * or one of two dictionaries keyed by class id and attribute id; the Set methods merge new bits
 * into existing entries with bitwise OR, and the Clear methods remove whole entries. Update
 * replaces the stored rows with the current in-memory state inside one transaction. The internal
 * HasFlag methods answer lookups and are true only when every requested bit is present.
 */
using System;
using System.Data;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// This class provides import flags to mark treat attributes, classes and staging objects in different ways.
    /// </summary>
    public class ImportFlagManager
    {
        /// <summary>
        /// Name and id of the schema class whose rows hold the flags; Reset and LoadDataSet find
        /// the class by the id.
        /// </summary>
        internal const string ClassName = "SchemaStagingImportFlag";
        internal static readonly Guid ClassId = new Guid("{6D8A9A98-3E56-4e85-8EBA-EF7C31B36C9F}");

        /// <summary>
        /// Each stored row fills one of the three id columns, and that column tells Load and
        /// FillIntoDataSet what kind of row it is.
        /// </summary>
        internal const string TypeIdColumnName = "TypeId";
        internal static readonly Guid TypeIdColumnId = new Guid("{E0F5088B-8EBA-49c6-84B8-9C183B2B2BCB}");

        internal const string ClassIdColumnName = "ClassId";
        internal static readonly Guid ClassIdColumnId = new Guid("{9D9E2DA8-5B41-4a67-A0A5-AF0F94489D71}");

        internal const string AttributeIdColumnName = "AttributeId";
        internal static readonly Guid AttributeIdColumnId = new Guid("{A94EF8E5-8692-436c-9817-5A06F661943A}");

        internal const string FlagColumnName = "Flag";
        internal static readonly Guid FlagColumnId = new Guid("{99571794-77C7-4d5b-92DC-9F4FDEA0F49E}");

        /// <summary>
        /// Only one type id is kept, so a second type row or a SetMainFlag call for another type
        /// replaces it.
        /// </summary>
        private Guid _typeId;
        private ImportFlag _typeFlag = ImportFlag.NotSet;
        /// <summary>
        /// Keyed by class id and attribute id; each value is the OR of every flag set for that key.
        /// </summary>
        private readonly Dictionary<Guid, ImportFlag> _classFlags;
        private readonly Dictionary<Guid, ImportFlag> _attributeFlags;

        private readonly SchemaManager _schemaManager;
        /// <summary>
        /// Reused by Load and Update; LoadDataSet replaces it with a fresh DataSet on each call.
        /// </summary>
        private DataSet _flagDataSet;

        /// <summary>
        /// Resets the specified command builder.
        /// </summary>
        /// <param name="commandBuilder">The command builder.</param>
        /// <param name="schemaManager">The schema manager.</param>
        internal static void Reset(QueryCommandBuilder commandBuilder, SchemaManager schemaManager)
		{
            // Purges the flag class through the given builder, which removes the stored rows
            // before Update writes new ones.
            ObjectClass oc = schemaManager.GetClass(ClassId);
            commandBuilder.PurgeClass(oc);
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportFlagManager"/> class.
        /// </summary>
        public ImportFlagManager()
        {
            _schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
            _classFlags = new Dictionary<Guid, ImportFlag>();
            _attributeFlags = new Dictionary<Guid, ImportFlag>();
        }

        /// <summary>
        /// Adds stored flags to the in-memory state without clearing it first, so calling Load
        /// twice ORs the same bits in again.
        /// </summary>
        internal void Load()
        {
            LoadDataSet();
            DataTable tbl = _flagDataSet.Tables[0];
            foreach (DataRow row in tbl.Rows)
            {
                // A missing or unreadable Flag value gives NotSet, so the row still registers its
                // id.
                ImportFlag flag = GetFlag(row);
                // The checks run in the order type, class, attribute, so only the first non-null
                // id column of a row counts.
                if (!row.IsNull(TypeIdColumnName))
                {
                    _typeId = (Guid)row[TypeIdColumnName];
                    _typeFlag = flag;
                }
                else if (!row.IsNull(ClassIdColumnName))
                {
                    Guid classId = (Guid)row[ClassIdColumnName];
                    // Goes through the public SetClassFlag, which throws if the stored class
                    // exists but is not a staging class.
                    if (_schemaManager.ContainsClass(classId))
                    {
                        SetClassFlag(classId, flag);
                    }
                }
                else if (!row.IsNull(AttributeIdColumnName))
                {
                    Guid attrId = (Guid)row[AttributeIdColumnName];
                    if (_schemaManager.ObjectAttributes.Contains(attrId))
                    {
                        // Attribute rows skip the staging checks of SetAttributeFlag and only need
                        // the attribute to exist in the schema.
                        if (_attributeFlags.ContainsKey(attrId))
                        {
                            _attributeFlags[attrId] |= flag;
                        }
                        else
                        {
                            _attributeFlags.Add(attrId, flag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns NotSet when the column is null or when unboxing the value to ImportFlag throws.
        /// </summary>
        private ImportFlag GetFlag(DataRow flagRow)
        {
            ImportFlag flag = ImportFlag.NotSet;
            if (!flagRow.IsNull(FlagColumnName))
            {
                try
                {
                    flag = (ImportFlag) flagRow[FlagColumnName];
                }
                catch
                {
                }
            }
            return flag;
        }

        private void LoadDataSet()
       		{
            // Requests all columns of the flag class with an empty condition and loads the result
            // into a new DataSet, whose first table the other methods use.
            FragmentRequestBase xRequest = new FragmentRequestBase(ClassId, ColumnSelectOption.All, string.Empty);

            _flagDataSet = new DataSet();
            xRequest.DataSet = _flagDataSet;																						
            xRequest.Load();
        }

        /// <summary>
        /// Updates this instance. All changes made to the import flags are made persistent.
        /// </summary>
        public void Update()
        {
            // Purge, reload and insert share one transaction scope, so nothing is stored unless
            // scope.Complete runs.
            using (SPSTransactionScope scope = new SPSTransactionScope())
            {
                using (QueryCommandBuilder commandBuilder = new QueryCommandBuilder(_schemaManager, SPSTransaction.Current))
                {
                    Reset(commandBuilder, _schemaManager);
                }
                using (UpdateCommandBuilder updateBuilder = new UpdateCommandBuilder(_schemaManager, SPSTransaction.Current))
                {
                    // Loading after the purge gives a table with the class's columns to which
                    // FillIntoDataSet adds its rows.
                    LoadDataSet();
                    FillIntoDataSet();
                    // Writes the rows that FillIntoDataSet added, through UpdateUnsecure.
                    updateBuilder.UpdateUnsecure(_flagDataSet.Tables);
                }
                scope.Complete();
            }
        }

        /// <summary>
        /// Each row gets a new sequential ID, so the rows written by one Update never reuse the IDs
        /// of the rows it purged.
        /// </summary>
        private void FillIntoDataSet()
        {
            DataTable tbl = _flagDataSet.Tables[0];
            // A type row is written on every call, whether or not SetMainFlag or Load has set a
            // type id.
            DataRow type = tbl.NewRow();
            type["ID"] = SequentialGuid.NewSqlGuid();
            type[TypeIdColumnName] = _typeId;
            type[FlagColumnName] = _typeFlag;
            tbl.Rows.Add(type);

            foreach (KeyValuePair<Guid, ImportFlag> kvp in _classFlags)
            {
                DataRow row = tbl.NewRow();
                row["ID"] = SequentialGuid.NewSqlGuid();
                row[ClassIdColumnName] = kvp.Key;
                row[FlagColumnName] = kvp.Value;
                tbl.Rows.Add(row);
            }

            foreach (KeyValuePair<Guid, ImportFlag> kvp in _attributeFlags)
            {
                DataRow row = tbl.NewRow();
                row["ID"] = SequentialGuid.NewSqlGuid();
                row[AttributeIdColumnName] = kvp.Key;
                row[FlagColumnName] = kvp.Value;
                tbl.Rows.Add(row);
            }
        }
        
        /// <summary>
        /// Adds a flag for the specified staging type.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="flag">The flag.</param>
        /// <exception cref="SPSSchemaBuilderException">
        ///             Gets thrown if the specified type does not belong to a staging configuration.
        ///         </exception>
        ///         <remarks>
        ///             Using this method more than once hast no effect - flags simply cannot exist more than once.
        ///             Instead, you can add more flags using the binary OR operator.
        ///             This means that every flag is set only once.
        ///         </remarks>
        public void SetMainFlag(Guid typeId, ImportFlag flag)
        {
            // The type must exist and be marked as a staging type; otherwise nothing changes and
            // an exception is thrown.
            if (!_schemaManager.ObjectTypes.Contains(typeId) || 
                _schemaManager.ObjectTypes[typeId].IsSchemaObject != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "TypeNotExistOrNotStaging",typeId);
            }
            _typeId = typeId;
            // The OR keeps earlier bits, also when typeId differs from the previous id.
            _typeFlag |= flag;
        }

        /// <summary>
        /// Clears the main flag.
        /// </summary>
        public void ClearMainFlag()
        {
            // Keeps _typeId, so the next FillIntoDataSet still writes a row for that type with
            // NotSet.
            _typeFlag = ImportFlag.NotSet;
        }

        /// <summary>
        /// Rejects ids of classes that are missing or not staging classes; for a known class the
        /// new bits are ORed into the existing value.
        /// </summary>
        public void SetClassFlag(Guid classId, ImportFlag flag)
        {
            if (!_schemaManager.ObjectClasses.Contains(classId) ||
                _schemaManager.ObjectClasses[classId].IsSchemaObject != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "ClassNotExistOrNotStaging", classId);
            }
            if (_classFlags.ContainsKey(classId))
            {
                _classFlags[classId] |= flag;
            }
            else
            {
                _classFlags.Add(classId, flag);
            }
        }

        /// <summary>
        /// Removes the whole entry, not single bits; an id without an entry passes the checks and
        /// changes nothing.
        /// </summary>
        public void ClearClassFlag(Guid classId)
        {
            if (!_schemaManager.ObjectClasses.Contains(classId) ||
                _schemaManager.ObjectClasses[classId].IsSchemaObject != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "ClassNotExistOrNotStaging", classId);
            }
            if (_classFlags.ContainsKey(classId))
            {
                _classFlags.Remove(classId);
            }
        }
        /// <summary>
        /// Checks that the class is a staging class and owns the attribute, but stores the flag by
        /// attribute id only, so the class id is not kept.
        /// </summary>
        public void SetAttributeFlag(Guid classId, Guid attributeId, ImportFlag flag)
        {
            if (!_schemaManager.ObjectClasses.Contains(classId) ||
                _schemaManager.ObjectClasses[classId].IsSchemaObject != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "ClassNotExistOrNotStaging", classId);
            }
            // The attribute must belong to the given class, not just exist somewhere in the
            // schema.
            if (!_schemaManager.ObjectClasses[classId].AttributeTable.Contains(attributeId))
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "StagingClassHasNoAttributeWithId", classId, attributeId);
            }
            if (_attributeFlags.ContainsKey(attributeId))
            {
                _attributeFlags[attributeId] |= flag;
            }
            else
            {
                _attributeFlags.Add(attributeId, flag);
            }
        }
        /// <summary>
        /// Uses the same class and attribute checks as SetAttributeFlag, then removes every bit of
        /// that attribute.
        /// </summary>
        public void ClearAttributeFlag(Guid classId, Guid attributeId)
        {
            if (!_schemaManager.ObjectClasses.Contains(classId) ||
                _schemaManager.ObjectClasses[classId].IsSchemaObject != InternalType.Staging)
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "ClassNotExistOrNotStaging", classId);
            }
            if (!_schemaManager.ObjectClasses[classId].AttributeTable.Contains(attributeId))
            {
                throw new SPSSchemaBuilderException(typeof(ImportFlagManager), "StagingClassHasNoAttributeWithId", classId, attributeId);
            }
            if (_attributeFlags.ContainsKey(attributeId))
            {
                _attributeFlags.Remove(attributeId);
            }
        }

        /// <summary>
        /// True only for the stored type id and when all requested bits are set; for example, with
        /// A|B stored, A gives true and A|C gives false.
        /// </summary>
        internal bool TypeHasFlag(Guid typeId, ImportFlag flag)
        {
            if (_typeId == typeId && (_typeFlag & flag) == flag)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A class without an entry gives false, without any check against the schema.
        /// </summary>
        internal bool ClassHasFlag(Guid classId, ImportFlag flag)
        {
            if (_classFlags.ContainsKey(classId) && (_classFlags[classId] & flag) == flag)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Attribute lookups use the attribute id alone and the same all-bits rule as the other two
        /// checks.
        /// </summary>
        internal bool AttributeHasFlag(Guid attributeId, ImportFlag flag)
        {
            if (_attributeFlags.ContainsKey(attributeId) && (_attributeFlags[attributeId] & flag) == flag)
            {
                return true;
            }
            return false;
        }
    }
}
