/*
 * Collects the parameters of an SQL statement, naming each value-based one "@SelectParameterN" and
 * reusing that name when the same type and value text comes back. Callers add values while they
 * build the SQL text and may mark some names as list parameters. They then put the text from
 * GetSqlForParameters before the statement and copy the parameters onto a DbCommand with
 * AddParametersToCommand or SqlParameters, or export them with FillParameterList. List parameters
 * become structured parameters from the connection fabric fetched from SPSDataEngine at
 * construction, and the others become plain input parameters. Clear empties both maps, so one
 * instance can be reused for another statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Valnonex.DataLayer.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    /// <summary>
    /// Holds the parameters of one statement: value-keyed entries share generated names, while
    /// name-keyed entries are added under their own names.
    /// </summary>
    public class SPSParameterCollection
    {
        /// <summary>
        /// Stays below the command parameter limit; CheckSize throws once the count exceeds this.
        /// </summary>
        private const int MaxParameterCount = 2099;

        /// <summary>
        /// Maps a key to its parameter, where the key is type plus value text, a caller-given key,
        /// or a parameter name; the count of entries drives the generated numbering.
        /// </summary>
        private readonly Dictionary<string, SPSParameter> _internalDictionary;
        private readonly IM42ConnectionFabric _m42ConnectionFabric;
        /// <summary>
        /// Maps a list parameter name to the SQL type used for the id column of its temp table.
        /// </summary>
        private readonly Dictionary<string, string> _listParameters = new Dictionary<string, string>();

        public SPSParameterCollection()
        {
            _internalDictionary = new Dictionary<string, SPSParameter>();
            // The fabric is fetched once here, so SPSDataEngine must be set up before any
            // collection is created.
            _m42ConnectionFabric = SPSDataEngine.Instance().M42ConnectionFabric;
        }

        internal string Add(System.Data.DbType sqlType, object parameterValue)
        {
            string key = CreateKey(sqlType, parameterValue);
            // The key is type plus value text, e.g. "Guid;<value>", so repeated values reuse one
            // name.
            return Add(sqlType, parameterValue, CreateKey(sqlType, parameterValue), null);
        }

        /// <summary>
        /// Works like the two-argument overload but with a fixed length; a length of 50 later sets
        /// Size 50 on the command parameter.
        /// </summary>
        internal string Add(System.Data.DbType sqlType, object parameterValue, int parameterLength)
        {
            string key = CreateKey(sqlType, parameterValue);
            return Add(sqlType, parameterValue, CreateKey(sqlType, parameterValue), parameterLength, null);
        }

        /// <summary>
        /// Length 0 means the provider's default size is kept when the command is filled.
        /// </summary>
        internal string Add(System.Data.DbType sqlType, object parameterValue, string key, string sqlTypeName = null)
        {
            return Add(sqlType, parameterValue, key, 0, sqlTypeName);
        }

        internal string Add(System.Data.DbType sqlType, object parameterValue, string key, int parameterLength, string sqlTypeName = null)
        {
            SPSParameter sqlParameter = null;
            // A duplicate key returns the existing name; the new value and length are ignored.
            if (!_internalDictionary.ContainsKey(key))
            {
                // The limit is checked only for new keys, so reusing an existing name never
                // triggers it.
                CheckSize();
                // Names use the current count, so removing entries would produce clashing names;
                // only Clear removes them.
                string parameterName = "@SelectParameter" + _internalDictionary.Count;
                // With three stored entries, the new parameter is named @SelectParameter3.
                sqlParameter = new SPSParameter(parameterName, sqlType, parameterValue, parameterLength, sqlTypeName);
                _internalDictionary.Add(key, sqlParameter);
            }
            else
                sqlParameter = _internalDictionary[key];
            return sqlParameter.ParameterName;
        }

        /// <summary>
        /// Keyed by the caller's parameter name rather than by type and value text; the source
        /// column is copied onto the DbParameter later.
        /// </summary>
        internal SPSParameter Add(string parameterName, string sourceColumn, System.Data.DbType sqlType, int parameterLength)
        {
            SPSParameter sqlParameter = null;
            // Named parameters must be unique; a duplicate throws instead of being reused.
            if (!_internalDictionary.ContainsKey(parameterName))
            {
                CheckSize();
                sqlParameter = new SPSParameter(parameterName, sourceColumn, sqlType, parameterLength);
                _internalDictionary.Add(parameterName, sqlParameter);
            }
            else
            {
                throw new SQLConnectorException(typeof(SPSParameterCollection), "SQLParameterExists", new object[] { parameterName });
            }
            return sqlParameter;
        }

        /// <summary>
        /// Each list parameter becomes a temp table #IDs&lt;name without @&gt; filled from the
        /// table-valued parameter; nvarchar is widened and given the database collation to allow
        /// comparisons.
        /// </summary>
        public string GetSqlForParameters()
        {
            // With no list parameters the result is an empty string.
            StringBuilder sqlStringBuilder = new StringBuilder();
            foreach (var tableValuedParameters in _listParameters)
            {
                var type = tableValuedParameters.Value == "nvarchar" ? "nvarchar(max) collate database_default" : tableValuedParameters.Value;
                // A name "@SelectParameter3" marked with "int" yields "create table
                // #IDsSelectParameter3 (id int)" followed by an INSERT that selects ID from
                // @SelectParameter3.
                sqlStringBuilder.AppendFormat("create table #IDs{0} (id {2})\r\n" + "INSERT INTO #IDs{0} (id) SELECT ID FROM {1}\r\n", tableValuedParameters.Key.Replace("@", ""), tableValuedParameters.Key, type);

            }

            return sqlStringBuilder.ToString();

        }

        /// <summary>
        /// Counts both value-keyed and name-keyed entries, which is the same count that CheckSize
        /// limits.
        /// </summary>
        internal int Count
        {
            get
            {
                return this._internalDictionary.Count;
            }
        }

        internal bool Contains(string key)
        {
            return this._internalDictionary.ContainsKey(key);
        }

        internal void Clear()
        {
            // Emptying the dictionary restarts the generated names at @SelectParameter0.
            this._internalDictionary.Clear();
            this._listParameters.Clear();
        }

        internal string GetParameterName(string key)
        {
            // An absent key gives null, the same result as a stored null entry, so callers cannot
            // tell the two apart.
            if (this.Contains(key))
            {
                var sqlParameter = _internalDictionary[key];
                if (sqlParameter != null) return sqlParameter.ParameterName;
            }
            return null;
        }

        internal object GetParameterValue(string key)
        {
            if (this.Contains(key))
            {
                var sqlParameter = _internalDictionary[key];
                if (sqlParameter != null) return sqlParameter.ParameterValue;
            }
            return null;
        }

        /// <summary>
        /// Returns a nullable DbType so an absent key gives null instead of a default type.
        /// </summary>
        internal System.Data.DbType? GetParameterType(string key)
        {
            if (this.Contains(key))
            {
                var sqlParameter = _internalDictionary[key];
                if (sqlParameter != null) return sqlParameter.SqlType;
            }
            return null;
        }


        /// <summary>
        /// Only names already in the collection are marked; the key is stored as the SQL type of
        /// the id column.
        /// </summary>
        internal void MarkAsListParameter(string parameterName, string key)
        {
            // The dictionary is keyed by key, not by name, so finding the name scans every stored
            // parameter.
            if (_internalDictionary.Values.Any(e => e.ParameterName == parameterName))
            {
                // Marking the same name again keeps the first type.
                if (!this._listParameters.ContainsKey(parameterName))
                {
                    _listParameters.Add(parameterName, key);
                }
            }
        }

        public void AddParametersToCommand(System.Data.Common.DbCommand sqlCommand)
        {
            foreach (var sqlParam in this._internalDictionary.Values)
            {
                // Parameters already on the command are skipped so the same command can be filled
                // twice.
                if (sqlCommand.Parameters.Contains(sqlParam.ParameterName))
                {
                    continue;
                }

                // The fabric builds list parameters from SqlTypeName and the value; the type
                // stored by MarkAsListParameter is used only for the temp table.
                if (_listParameters.ContainsKey(sqlParam.ParameterName))
                {
                    sqlCommand.Parameters.Add(_m42ConnectionFabric.GetStructuredParameter(sqlParam.ParameterName, sqlParam.SqlTypeName, sqlParam.ParameterValue));
                    continue;
                }
                System.Data.Common.DbParameter objectParameter = sqlCommand.CreateParameter();
                objectParameter.ParameterName = sqlParam.ParameterName;
                objectParameter.Value = sqlParam.ParameterValue;
                objectParameter.DbType = sqlParam.SqlType;
                // Positive length sets Size, -1 passes through, zero keeps the provider's default.
                objectParameter.Size = sqlParam.ParameterLength > 0 ? sqlParam.ParameterLength                                                         : (sqlParam.ParameterLength == -1 ? -1 : objectParameter.Size);
                objectParameter.Direction = System.Data.ParameterDirection.Input;
                objectParameter.SourceColumn = sqlParam.SourceColumn;
                objectParameter.SourceVersion = sqlParam.SourceVersion;

                sqlCommand.Parameters.Add(objectParameter);
            }
        }

        internal void FillParameterList(List<QueryParameter> parameters)
        {
            // Appends to the caller's list without clearing it, and list parameters are reported
            // like any other.
            parameters.AddRange(_internalDictionary.Values.Select(spsParameter =>
            {
                // Types outside this list are reported as Variant.
                var sqlDbType = spsParameter.SqlType switch
                {
                    DbType.Guid => System.Data.SqlDbType.UniqueIdentifier,
                    DbType.String => System.Data.SqlDbType.NVarChar,
                    DbType.Int32 => System.Data.SqlDbType.Int,
                    DbType.DateTime => System.Data.SqlDbType.DateTime,
                    _ => System.Data.SqlDbType.Variant,
                };
                var name = spsParameter.ParameterName;
                var value = spsParameter.ParameterValue;
                return new QueryParameter(name, value, sqlDbType);
            }));
        }

        private string CreateKey(DbType sqlType, object parameterValue)
        {
            // A null value gives the key "Type" without separator, so all nulls of one type share a parameter.
            if (parameterValue == null) return sqlType.ToString();
            // DateTime uses the round-trip "o" format with the invariant culture, so the key does
            // not depend on the current culture and keeps tick precision; other values use
            // ToString, so Int32 and 5 give "Int32;5".
            return sqlType + ";" +
                   (parameterValue is DateTime dateTime ? dateTime.ToString("o", CultureInfo.InvariantCulture) : parameterValue.ToString());
        }

        private void CheckSize()
        {
            // With 2099 entries the check passes and the collection grows to 2100; the next new
            // key then throws.
            if (_internalDictionary.Count > MaxParameterCount)
            {
                throw new SQLConnectorException("Persistence.SPSParameterCollection.TooManyParameters");
            }
        }

        /// <summary>
        /// Produces the same parameters as AddParametersToCommand, lazily, created from the
        /// command's factory.
        /// </summary>
        internal IEnumerable<System.Data.Common.DbParameter> SqlParameters(Command.IQueryCommand command)
        {
            // As an iterator, this body runs only when the sequence is enumerated, so GetDbCommand
            // is called at the first MoveNext; unlike AddParametersToCommand, names already on the
            // command are not skipped.
            var sqlCommand = command.GetDbCommand();
            // Changing the collection while the sequence is being enumerated makes the dictionary
            // enumerator throw.
            foreach (var parameter in _internalDictionary.Values)
            {
                if (_listParameters.ContainsKey(parameter.ParameterName))
                {
                    yield return _m42ConnectionFabric.GetStructuredParameter(parameter.ParameterName, parameter.SqlTypeName, parameter.ParameterValue);
                    continue;
                }

                System.Data.Common.DbParameter sqlParameter = sqlCommand.CreateParameter();
                sqlParameter.ParameterName = parameter.ParameterName;
                sqlParameter.Value = parameter.ParameterValue;
                sqlParameter.DbType = parameter.SqlType;
                sqlParameter.Size = parameter.ParameterLength > 0 ? parameter.ParameterLength
                                                                        : (parameter.ParameterLength == -1 ? -1 : sqlParameter.Size);
                sqlParameter.Direction = System.Data.ParameterDirection.Input;
                sqlParameter.SourceColumn = parameter.SourceColumn;
                sqlParameter.SourceVersion = parameter.SourceVersion;
                yield return sqlParameter;
            }
        }
    }
}
