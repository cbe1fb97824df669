using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.DataReader
{
    /// <summary>
    /// Reads values of objects by class, with no restriction to an object type. A class is resolved
    /// by name or by id, and a missing class raises SPSDataEngineException.
    /// </summary>
    public class ClassReader : DataReader
    {
        #region C-TOR

        /// <summary>
        /// Private because only static members are used.
        /// </summary>
        private ClassReader()
        {
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(string className, System.Guid fragmentID, string condition)
        {
            return EvaluateCondition(className, fragmentID, condition, null);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(System.Guid classID, System.Guid fragmentID, string condition)
        {
            return EvaluateCondition(classID, fragmentID, condition, null);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(string className, System.Guid fragmentID, string condition, string classAlias)
        {
            // A condition holds when a row exists for the fragment with it applied. The selected
            // ID column is non-null for every matching row, so "not null" means "found".
            return GetValue(className, fragmentID, GetASQLColumnForEvaluate(classAlias), condition, classAlias) != null;
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static bool EvaluateCondition(System.Guid classID, System.Guid fragmentID, string condition, string classAlias)
        {
            // Same rule as the name overload: true only when the filtered query returns a row.
            return GetValue(classID, fragmentID, GetASQLColumnForEvaluate(classAlias), condition, classAlias) != null;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <returns></returns>
        public static object GetValue(string className, System.Guid fragmentID, string asqlColumn)
        {
            // Without a condition, only the fragment ID filters the query.
            return GetValue(className, fragmentID, asqlColumn, null, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid classID, System.Guid fragmentID, string asqlColumn)
        {
            return GetValue(classID, fragmentID, asqlColumn, null, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static object GetValue(string className, System.Guid fragmentID, string asqlColumn, string condition)
        {
            return GetValue(className, fragmentID, asqlColumn, condition, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid classID, System.Guid fragmentID, string asqlColumn, string condition)
        {
            return GetValue(classID, fragmentID, asqlColumn, condition, null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static object GetValue(string className, System.Guid fragmentID, string asqlColumn, string condition, string classAlias)
        {
            // Throws ClassNameNotFound before any query runs if the class is unknown.
            return GetValue(GetObjectClass(className), fragmentID, asqlColumn, condition, classAlias);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static object GetValue(System.Guid classID, System.Guid fragmentID, string asqlColumn, string condition, string classAlias)
        {
            // Throws ClassIDNotFound if the id is not in the current schema.
            return GetValue(GetObjectClass(classID), fragmentID, asqlColumn, condition, classAlias);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(string className, System.Guid fragmentID, string asqlColumns)
        {
            return GetValues(className, fragmentID, asqlColumns, null, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(System.Guid classID, System.Guid fragmentID, string asqlColumns)
        {
            return GetValues(classID, fragmentID, asqlColumns, null, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(string className, System.Guid fragmentID, string asqlColumns, string condition)
        {
            return GetValues(className, fragmentID, asqlColumns, condition, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(System.Guid classID, System.Guid fragmentID, string asqlColumns, string condition)
        {
            return GetValues(classID, fragmentID, asqlColumns, condition, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(string className, System.Guid fragmentID, string asqlColumns, string condition, string classAlias)
        {
            // Resolves the class first, so an unknown name fails before any parsing.
            return GetValues(GetObjectClass(className), fragmentID, asqlColumns, condition, classAlias);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="classID">The class id.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        public static ClassReaderResult GetValues(System.Guid classID, System.Guid fragmentID, string asqlColumns, string condition, string classAlias)
        {
            return GetValues(GetObjectClass(classID), fragmentID, asqlColumns, condition, classAlias);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="objectClass">The object class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        private static object GetValue(ObjectClass objectClass, System.Guid fragmentID, string asqlColumn, string condition, string classAlias)
        {
            // A null object type means every type of the class is returned.
            return GetValue(objectClass, fragmentID, asqlColumn, condition, classAlias, null);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="objectClass">The object class.</param>
        /// <param name="fragmentID">The fragment ID.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="classAlias">The class alias.</param>
        /// <returns></returns>
        private static ClassReaderResult GetValues(ObjectClass objectClass, System.Guid fragmentID, string asqlColumn, string condition, string classAlias)
        {
            // A null result means no rows matched. It is passed through rather than wrapped.
            var result = GetValues(objectClass, fragmentID, asqlColumn, condition, classAlias, null);
            if ( result != null )
            {
                return new ClassReaderResult( result );
            }
            return null;
        }

        /// <summary>
        /// Gets the name of the object class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        /// <exception cref="SPSDataEngineException"></exception>
        private static ObjectClass GetObjectClass(string className)
        {
            // Uses the schema of the current context, so the same name may resolve differently per
            // context.
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            var objectClass = schemaManager.GetClass(className);
            if (objectClass == null)
                throw new SPSDataEngineException(typeof(ClassReader), "ClassNameNotFound", new object[] { className });
            return objectClass;
        }

        /// <summary>
        /// Gets the name of the object class.
        /// </summary>
        /// <param name="classID">The object class id.</param>
        /// <returns></returns>
        /// <exception cref="SPSDataEngineException"></exception>
        private static ObjectClass GetObjectClass(System.Guid classID)
        {
            // Uses the schema of the current context, as the name lookup does.
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            var objectClass = schemaManager.GetClass(classID);
            if ( objectClass == null )
                throw new SPSDataEngineException( typeof( ClassReader ), "ClassIDNotFound", new object[] { classID } );
            return objectClass;
        }
        #endregion
    }
}
