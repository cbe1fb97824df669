using System;
using System.Collections.Generic;
using System.Data;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Service for data reading.
    /// </summary>
    public interface IDataReaderProvider
    {
        /// <summary>
        /// Internal - only for system and platform use.
        /// </summary>
        /// <param name="className">Schema-class full name.</param>
        /// <param name="columns">Column names for the select statement</param>
        /// <param name="columnTypes">Dictionary with columnName:type pairs for schema of the resulting data row</param>
        /// <param name="whereExpression">where expression; where keyword is not required; if not defined, all records will be returned</param>
        /// <returns>List of rows depending on the where-expression.</returns>
        DataRow[] GetDataList(string className, string columns, Dictionary<string, Type> columnTypes, string whereExpression = null);
        
        
        /// <summary>
        /// Internal - only for system and platform use.
        /// </summary>
        /// <param name="className">Schema-class full name.</param>
        /// <param name="columns">Column names for the select statement</param>
        /// <param name="whereExpression">where expression; where keyword is not required; if not defined, all records will be returned</param>
        /// <returns>List of rows depending on the where-expression.</returns>
        DataRow[] GetDataList(string className, string columns, string whereExpression = null);


        /// <summary>
        /// Internal - only for system and platform use.
        /// </summary>
        /// <param name="className">Schema-class full name.</param>
        /// <param name="columns">Column names for the select statement</param>
        /// <param name="culture">Culture info number. If null or not specified, the current culture will be used.</param>
        /// <param name="whereExpression">where expression; where keyword is not required; if not defined, all records will be returned</param>
        /// <param name="orderBy">Order by, e.g. orderBy = new string[] { "column1 asc", "column2 desc" }</param>
        /// <returns>List of rows depending on the where-expression.</returns>
        DataRow[] GetDataList(string className, string columns, int? culture, string whereExpression = null, string[] orderBy = null);

        /// <summary>
        /// Get the value of a object
        /// </summary>
        /// <param name="typeName">Attribute class name</param>
        /// <param name="id">Id of the object</param>
        /// <param name="columnExpression">Column expression in List of attributenames and const values. e.g. "Caption", "IntAttr, 1"</param>
        /// <returns>Null or the object value depending on the column expression</returns>
        T GetObjectValue<T>(string typeName, Guid id, string columnExpression);
        
        /// <summary>
        /// Get the value of an attribute fragment
        /// </summary>
        /// <param name="className">Attribute class name</param>
        /// <param name="id">Id of the object</param>
        /// <param name="columnExpression">Column expression in List of attributenames and const values. e.g. "IntAttribute, 1"</param>
        /// <returns>Null or the fragment value depending on the column expression</returns>
        T GetFragmentValue<T>(string className, Guid id, string columnExpression);
    }
}
