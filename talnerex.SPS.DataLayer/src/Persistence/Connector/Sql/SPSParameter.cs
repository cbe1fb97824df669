/*
 * Describes one database command parameter: its name, DbType, either a fixed value or a source
 * column, an optional length and an optional SQL type name. All fields except the row version are
 * readonly and set once by a constructor. Every constructor chains to the private one, so
 * SourceVersion starts as DataRowVersion.Current and is the only value that can change later.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class SPSParameter
    {
        private readonly System.Data.DbType _sqlType;
        private readonly string _parameterName;
        private readonly object _parameterValue;
        private readonly string _sourceColumn;
        /// <summary>
        /// Constructors without a length argument leave this at 0, which overrides neither the size
        /// detection nor the default.
        /// </summary>
        private readonly int _parameterLength = 0;
        /// <summary>
        /// The only field without readonly, so the row version can be changed after construction
        /// through SourceVersion.
        /// </summary>
        private System.Data.DataRowVersion _sourceVersion;
        private readonly string _sqlTypeName;

        private SPSParameter()
        {
            // Runs before every public constructor body and sets the default row version.
            _sourceVersion = System.Data.DataRowVersion.Current;
        }

        //if parameterLength &lt; 0 override automatic size detection
        //if parameterLength > 0 override the defaultValue
        internal SPSParameter(string parameterName, string sourceColumn, System.Data.DbType sqlType, int parameterLength)
            : this()
        {
            // The source-column form, used for values taken from a data row. The value and the SQL
            // type name stay null.
            this._sqlType = sqlType;
            this._parameterName = parameterName;
            this._sourceColumn = sourceColumn;
            this._parameterLength = parameterLength;
        }

        //if parameterLength &lt; 0 override automatic size detection
        //if parameterLength > 0 override the defaultValue
        internal SPSParameter(string parameterName, System.Data.DbType sqlType, object parameterValue, int parameterLength, string sqlSqlTypeName = null)
            : this()
        {
            this._sqlType = sqlType;
            this._parameterName = parameterName;
            this._parameterValue = parameterValue;
            this._parameterLength = parameterLength;
            this._sourceColumn = null;
            // Only this constructor sets the SQL type name. Parameters made any other way report
            // null.
            _sqlTypeName = sqlSqlTypeName;
        }

        internal SPSParameter(string parameterName, System.Data.DbType sqlType, object parameterValue)
            : this()
        {
            // The fixed-value form. Its length stays 0 and it has no source column.
            this._sqlType = sqlType;
            this._parameterName = parameterName;
            this._parameterValue = parameterValue;
            this._sourceColumn = null;
        }

        internal SPSParameter(string parameterName, System.Data.DbType sqlType, string sourceColumn, object parameterValue) :
            this(parameterName, sqlType, parameterValue)
        {
            // Runs after the chained constructor has set the column to null and replaces it, so
            // this parameter has both a value and a source column.
            this._sourceColumn = sourceColumn;
        }

        internal System.Data.DbType SqlType
        {
            get
            {
                return _sqlType;
            }
        }

        internal string SqlTypeName
        {
            get
            {
                return _sqlTypeName;
            }
        }

        internal string ParameterName
        {
            get
            {
                return _parameterName;
            }
        }

        internal object ParameterValue
        {
            get
            {
                return _parameterValue;
            }
        }

        internal string SourceColumn
        {
            get
            {
                return _sourceColumn;
            }
        }

        internal int ParameterLength
        {
            get
            {
                return _parameterLength;
            }
        }

        /// <summary>
        /// Picks which version of the source row supplies the value. It is Current unless set here.
        /// </summary>
        internal System.Data.DataRowVersion SourceVersion
        {
            get
            {
                return _sourceVersion;
            }
            set
            {
                _sourceVersion = value;
            }
        }
    }
}
