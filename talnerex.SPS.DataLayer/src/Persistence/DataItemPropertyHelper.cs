/*
 * Reads the extended properties that tag DataTables and DataColumns with schema metadata: a
 * table's access type, class GUID and depth, and a column's attribute GUID and culture LCID. The
 * string constants are the property keys, and DataSetSchemaCreator writes several of the column
 * keys that these readers parse back. The readers handle bad or missing values in different ways.
 * The LCID reader falls back to the invariant culture, and the attribute lookup returns null. The
 * table readers throw engine or command-builder exceptions that wrap the parse failure. Class
 * lookups go from a table to its class GUID and then through the SchemaManager.
 */
using System;
using System.Data;
using System.Globalization;

using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence
{
	internal class DataItemPropertyHelper
	{
        /// <summary>
        /// Values are matched by name against the text stored under TableAccessType.
        /// </summary>
        public enum TableType
        {
            ReadOnly,
            Update,
            Lookup
        }

        public enum DataSetType
        {
            Object,
            Fragment,
            QueryResult
        }

        /// <summary>
        /// Keys for entries in DataTable and DataColumn ExtendedProperties; writers and readers
        /// must use the same text.
        /// </summary>
        public const string RelationClass = "RelationClass";
        public const string TableDepth = "TableDepth";
        public const string TableClassGuid = "TableClassGuid";
        public const string TableClassName = "TableClassName";
        public const string TableAccessType = "TableAccessType";

        public const string ColumnAttributeReadOnly = "ColumnAttributeReadOnly";
        public const string ColumnAttributeGuid = "ColumnAttributeGuid";
        public const string ColumnAttributeName = "ColumnAttributeName";
        public const string ColumnLCID = "ColumnLCID";

        /// <summary>
        /// Fixed class id that IsSPSActivityClassUnitOfWork compares a table's class GUID against.
        /// </summary>
        public static readonly Guid SPSActivityClassId = new Guid("CEE3C1C2-E39F-47DE-91A7-669EDEE8DCE3");

        public const string DataSetContentType = "DataSetContentType";
        public const string DataSetGetAllCultures = "DataSetGetAllCultures";
        public const string DataSetContentGuid = "DataSetContentGuid";
        public const string DataSetSchemaContext = "DataSetSchemaContext";
        public const string DataSetArchiveContext = "DataSetArchiveContext";

        public const string LookupTableInnerClassName = "LookupTableInnerClassName";
        public const string LookupTableRelationObject = "LookupTableRelationObject";
        public const string LookupTableOuterAttribute = "LookupTableOuterAttribute";
        public const string LookupTableInnerAttribute = "LookupTableInnerAttribute";
        public const string LookupTableInnerAttributeType = "LookupTableInnerAttributeType";
        public const string LookupTableRelationAttributeName = "LookupTableRelationAttributeName";
        public const string LookupTableRelationData = "LookupTableRelationData";

        /// <summary>
        /// Starts from the invariant culture LCID (127) and replaces it only when the property
        /// exists and its text parses as an int. Any exception, including a null value, is
        /// swallowed, so a stored "abc" yields 127.
        /// </summary>
        internal static int GetColumnLCID(DataColumn testColumn)
        {
            int columnCultureId = CultureInfo.InvariantCulture.LCID;
            if (testColumn.ExtendedProperties.Contains(DataItemPropertyHelper.ColumnLCID))
            {
                try
                {
                    columnCultureId = int.Parse(testColumn.ExtendedProperties[DataItemPropertyHelper.ColumnLCID].ToString());
                }
                catch
                {
                    // ignore parsing errors of CulturId setting.
                }
            }
            return columnCultureId;
        }

        /// <summary>
        /// A missing property gives a null string and a non-string value fails the cast. Enum.Parse
        /// rejects null or unknown names. Each of these is a SystemException and is rethrown as
        /// ExtendedPropertyNotFound. Enum.Parse also accepts numeric text, so "1" gives Update.
        /// </summary>
        public static DataItemPropertyHelper.TableType GetTableType(DataTable dataTable)
        {
            DataItemPropertyHelper.TableType dataType;
            try
            {
                dataType = (DataItemPropertyHelper.TableType)
                    Enum.Parse(typeof(DataItemPropertyHelper.TableType), (string)dataTable.ExtendedProperties[DataItemPropertyHelper.TableAccessType]);
            }
            catch (SystemException ex)
            {
                throw new SPSDataEngineException(typeof(DataItemPropertyHelper), ex, "ExtendedPropertyNotFound", DataItemPropertyHelper.TableAccessType);
            }
            return dataType;
        }
        /// <summary>
        /// A missing key makes new Guid(null) throw and malformed text throws a FormatException.
        /// Both are rethrown as ExtendedPropertyNotFound.
        /// </summary>
        public static Guid GetTableClassGuid(DataTable dataTable)
        {
            Guid tableClassGuid;
            try
            {
                tableClassGuid = new Guid((string)dataTable.ExtendedProperties[DataItemPropertyHelper.TableClassGuid]);
            }
            catch (SystemException ex)
            {
                throw new SPSDataEngineException(typeof(DataItemPropertyHelper), ex, "ExtendedPropertyNotFound", DataItemPropertyHelper.TableClassGuid);
            }
            return tableClassGuid;
        }

        /// <summary>
        /// A column without the key, or whose GUID is not in the class's AttributeTable, yields
        /// null, so callers must handle null. A present but malformed GUID throws
        /// ExtendedPropertyNoGuid instead.
        /// </summary>
        internal static ObjectAttribute GetColumnAttribute(DataColumn column, ObjectClass forClass)
        {
            if (column.ExtendedProperties.Contains(DataItemPropertyHelper.ColumnAttributeGuid))
            {
                Guid attributeId;
                try
                {
                    attributeId = new Guid((string)column.ExtendedProperties[DataItemPropertyHelper.ColumnAttributeGuid]);
                }
                catch (SystemException ex)
                {
                    throw new SPSDataEngineException(typeof(DataItemPropertyHelper), ex, "ExtendedPropertyNoGuid", DataItemPropertyHelper.ColumnAttributeGuid);
                }
                if (forClass.AttributeTable.Contains(attributeId))
                {
                    return forClass.AttributeTable[attributeId];
                }
            }

            return null;
        }
        /// <summary>
        /// Throws through GetTableClassGuid when the table carries no valid class GUID.
        /// </summary>
        internal static ObjectClass GetTableClass(DataTable table, SchemaManager manager)
        {
            var classGuid = DataItemPropertyHelper.GetTableClassGuid(table);
            return manager.GetClass(classGuid);
        }

        internal static int GetTableDepthForDataTable(DataTable table)
        {
            // The presence check comes first so that a missing key and a bad value report
            // different error codes.
            if (!(table.ExtendedProperties.ContainsKey(DataItemPropertyHelper.TableDepth)))
            {
                throw new CommandBuilderException(typeof(DataItemPropertyHelper), "ExtendedPropertyNotFound", DataItemPropertyHelper.TableDepth);
            }
            int tableDepth;
            try
            {
                // The value must be a string holding an integer, e.g. "2" gives 2. A non-string
                // value fails the cast, and the bare catch turns that into
                // ExtendedPropertyNoInteger as well.
                tableDepth = int.Parse((string)table.ExtendedProperties[DataItemPropertyHelper.TableDepth]);
            }
            catch
            {
                throw new CommandBuilderException(typeof(DataItemPropertyHelper), "ExtendedPropertyNoInteger", DataItemPropertyHelper.TableDepth);
            }
            return tableDepth;
        }

        /// <summary>
        /// Throws through GetTableClassGuid rather than returning false when the table has no valid
        /// class GUID.
        /// </summary>
        public static bool IsSPSActivityClassUnitOfWork(DataTable table)
        {
            return SPSActivityClassId == DataItemPropertyHelper.GetTableClassGuid(table);
        }
	}
}
