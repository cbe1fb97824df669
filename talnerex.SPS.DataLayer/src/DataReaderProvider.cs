/*
 * Reads data rows and single values from the data layer. The name-taking overloads turn class or
 * type names into IDs through SchemaReader and forward to the Guid overloads. List reads end in
 * InternalGetDataList, which builds and loads a FragmentRequestBase and copies the rows of its
 * select table into an array. The culture overloads switch the thread's culture and UI culture for
 * the length of the read and restore them afterwards. Single-value reads go through the static
 * DataReader readers, turning a null result into default(T).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Valnonex.Contracts.Platform.Data;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// DataReaderProvider
    /// </summary>
    public class DataReaderProvider : IDataReaderProvider
    {
        #region IDataReaderProvider Members

        /// <summary>
        /// Set only by the constructor, which does not check for null; every name-based overload
        /// calls it to resolve names.
        /// </summary>
        public ISchemaReaderProvider SchemaReader { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataReaderProvider"/> class.
        /// </summary>
        /// <param name="schemaReader">The schema reader.</param>
        public DataReaderProvider(ISchemaReaderProvider schemaReader)
        {
            SchemaReader = schemaReader;
        }


        public DataRow[] GetDataList(string tableName, string columns, string whereExpression = null)
        {
            return GetDataList(SchemaReader.ClassGetIdFromName(tableName), columns, whereExpression);
        }

        public DataRow[] GetDataList(string tableName, string columns, Dictionary<string, Type> columnTypes, string whereExpression = null)
        {
            return GetDataList(SchemaReader.ClassGetIdFromName(tableName), columns, whereExpression);
        }

        public DataRow[] GetDataList(Guid classId, String columns, String whereExpression = null)
        {
            // No ordering and no culture change; rows come back in whatever order the request
            // returns them.
            return InternalGetDataList(classId, columns, whereExpression, null);
        }

        public DataRow[] GetDataList(Guid classId, string columns, int? culture, string whereExpression = null, string[] orderBy = null)
        {
            System.Globalization.CultureInfo culturecurrentculture = Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo cultureuiculture = Thread.CurrentThread.CurrentUICulture;

            // The thread cultures are saved before any change, and the finally block
            // restores them.
            if (culture.HasValue && Thread.CurrentThread.CurrentCulture.LCID != culture)
            {
                culturecurrentculture = Thread.CurrentThread.CurrentCulture;
                cultureuiculture = Thread.CurrentThread.CurrentUICulture;
            }
            
            try
            {
                // With no culture given, LCID 9 is used. The cultures set here are restored
                // afterwards.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture ?? 9);
                return InternalGetDataList(classId, columns, whereExpression, orderBy);
            }
            finally
            {
                // The values were read before the try, so the thread gets back the cultures it had
                // on entry whether the read returns or throws.
                if (culturecurrentculture != null)
                {
                    Thread.CurrentThread.CurrentCulture = culturecurrentculture;
                    Thread.CurrentThread.CurrentUICulture = cultureuiculture;               
                }
            }


        }
        public DataRow[] GetDataList(string className, string columns, int? culture, string whereExpression = null, string[] orderBy = null)
        {
            // The class name is resolved to an ID first, then the culture-switching Guid overload
            // does the work.
            return GetDataList(SchemaReader.ClassGetIdFromName(className), columns, culture, whereExpression,
                                  orderBy);
        }

        public T GetFragmentValue<T>(Guid classId, Guid id, string columnExpression)
        {
            object oValue = DataReader.ClassReader.GetValue(classId, id, columnExpression);
            // A null result becomes default(T), for example 0 for int or null for a string; a
            // non-null value is cast directly, so a boxed long requested as int throws
            // InvalidCastException.
            if (oValue == null)
                return default(T);
            return (T)oValue;
        }

        public T GetFragmentValue<T>(string className, Guid id, string columnExpression)
        {
            return GetFragmentValue<T>(SchemaReader.ClassGetIdFromName(className), id, columnExpression);
        }

        public T GetObjectValue<T>(Guid typeId, Guid id, string columnExpression)
        {
            // Same null-to-default and direct-cast rules as GetFragmentValue, but this reads
            // through DataReader.ObjectReader using a type ID.
            object oValue = DataReader.ObjectReader.GetValue(typeId, id, columnExpression);
            if (oValue == null)
                return default(T);
            return (T)oValue;
        }

        public T GetObjectValue<T>(String typeName, Guid id, string columnExpression)
        {
            // Type names resolve through TypeGetIdFromName, whereas the class-name overloads use
            // ClassGetIdFromName.
            return GetObjectValue<T>(SchemaReader.TypeGetIdFromName(typeName), id, columnExpression);
        }

        #endregion

        #region Some Helper Functions
        private DataRow[] InternalGetDataList(Guid classId, string columns, string whereExpression = null, string[] orderBy = null)
        {
            // The where expression is set after construction through the initializer; a null where
            // or orderBy is passed on as is.
            FragmentRequestBase request = new FragmentRequestBase(classId, ColumnSelectOption.List, columns, 0, 0, orderBy) { Where = whereExpression };
            // Load has to run before DataSet is read; the rows of the table named by
            // SelectTableName are then copied into a new array, so an empty result gives an empty
            // array.
            request.Load();
            return request.DataSet.Tables[request.SelectTableName].Rows.Cast<DataRow>().ToArray();
        }
        #endregion
    }
}
