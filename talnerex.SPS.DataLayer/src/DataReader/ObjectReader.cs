using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.DataReader
{

    /// <summary>
    /// Read basic information from different classes.
    /// </summary>
    public class ObjectReader : DataReader
    {
        #region C-TOR

        /// <summary>
        /// Private because only static members are used.
        /// </summary>
        private ObjectReader()
        {
            
        }

        #endregion

        #region Methods
        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(string typeName, System.Guid objectID, string condition)
        {
            return EvaluateCondition(typeName, objectID, condition, null);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(System.Guid typeID, System.Guid objectID, string condition)
        {
            return EvaluateCondition(typeID, objectID, condition, null);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(string typeName, System.Guid objectID, string condition, string typeAlias)
        {
            // True only when the object exists, is of this type and meets the condition.
            return GetValue(typeName, objectID, GetASQLColumnForEvaluate(typeAlias), condition, typeAlias) != null;
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(System.Guid typeID, System.Guid objectID, string condition, string typeAlias)
        {
            // True only when the object exists, is of this type and meets the condition.
            return GetValue(typeID, objectID, GetASQLColumnForEvaluate(typeAlias), condition, typeAlias) != null;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <returns></returns>
        public static object GetValue(string typeName, System.Guid objectID, string asqlColumn)
        {
            // With no condition, only the object ID filters the query.
            return GetValue(typeName, objectID, asqlColumn, null, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid typeID, System.Guid objectID, string asqlColumn)
        {
            return GetValue(typeID, objectID, asqlColumn, null, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static object GetValue(string typeName, System.Guid objectID, string asqlColumn, string condition)
        {
            return GetValue(typeName, objectID, asqlColumn, condition, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid typeID, System.Guid objectID, string asqlColumn, string condition)
        {
            return GetValue(typeID, objectID, asqlColumn, condition, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static object GetValue(string typeName, System.Guid objectID, string asqlColumn, string condition, string typeAlias)
        {
            // Throws TypeNameNotFound before any query runs if the type is unknown.
            return GetValue(GetObjectType(typeName), objectID, asqlColumn, condition, typeAlias);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid typeID, System.Guid objectID, string asqlColumn, string condition, string typeAlias)
        {
            // Throws TypeIDNotFound if the type id is not in the current schema.
            return GetValue(GetObjectType(typeID), objectID, asqlColumn, condition, typeAlias);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(string typeName, System.Guid objectID, string asqlColumns)
        {
            return GetValues(typeName, objectID, asqlColumns, null, null);
        }
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(System.Guid typeID, System.Guid objectID, string asqlColumns)
        {
            return GetValues(typeID, objectID, asqlColumns, null, null); }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(string typeName, System.Guid objectID, string asqlColumns, string condition)
        {
            return GetValues(typeName, objectID, asqlColumns, condition, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(System.Guid typeID, System.Guid objectID, string asqlColumns, string condition)
        {
            return GetValues(typeID, objectID, asqlColumns, condition, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(string typeName, System.Guid objectID, string asqlColumns, string condition, string typeAlias)
        {
            // Resolves the type first, so an unknown name fails before parsing.
            return GetValues(GetObjectType(typeName), objectID, asqlColumns, condition, typeAlias);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        public static ObjectReaderResult GetValues(System.Guid typeID, System.Guid objectID, string asqlColumns, string condition, string typeAlias)
        {
            return GetValues(GetObjectType(typeID), objectID, asqlColumns, condition, typeAlias);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        private static object GetValue(ObjectType objectType, System.Guid objectID, string asqlColumn, string condition, string typeAlias)
        {
            // The query runs on the type's class and is restricted to this type, so objects of
            // other types in the class give no value.
            return GetValue(objectType.SchemaObjectClass, objectID, asqlColumn, condition, typeAlias, objectType);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <returns></returns>
        private static ObjectReaderResult GetValues(ObjectType objectType, System.Guid objectID, string asqlColumn, string condition, string typeAlias)
        {
            // The type's class is queried and the rows are restricted to the type.
            var result = GetValues(objectType.SchemaObjectClass, objectID, asqlColumn, condition, typeAlias, objectType);
            if (result != null)
            {
                // A null inner result stays null and is not wrapped.
                return new ObjectReaderResult(result);
            }
            return null;
        }

        /// <summary>
        /// Gets the name of the object type.
        /// </summary>
        /// <param name="typeName">Name of the object type.</param>
        /// <returns></returns>
        /// <exception cref="SPSDataEngineException"></exception>
        private static ObjectType GetObjectType(string typeName)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            // Checked first so that an unknown name raises TypeNameNotFound with the name.
            if (!schemaManager.ObjectTypes.Contains(typeName))
            {
                throw new SPSDataEngineException(typeof(ObjectReader), "TypeNameNotFound", new object[] { typeName });
            }

            return schemaManager.ObjectTypes[typeName];
        }

        /// <summary>
        /// Gets the name of the object type.
        /// </summary>
        /// <param name="typeID">The object type id.</param>
        /// <returns></returns>
        /// <exception cref="SPSDataEngineException"></exception>
        private static ObjectType GetObjectType(System.Guid typeID)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            // Checked first so that an unknown id raises TypeIDNotFound with the id.
            if (!schemaManager.ObjectTypes.Contains(typeID))
            {
                throw new SPSDataEngineException(typeof(ObjectReader), "TypeIDNotFound", new object[] { typeID });
            }

            return schemaManager.ObjectTypes[typeID];
        }
        #endregion
    }
}
