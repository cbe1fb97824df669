/*
 * Holds one SQL query parameter: a name, a value and a SqlDbType. All three are set once through
 * the internal constructor and are only readable afterwards.
 */
using System.Data;

namespace talnerex.SPS.DataLayer.Persistence
{
    public class QueryParameter
    {
        private readonly string _name;
        private readonly object _parameterValue;
        private readonly SqlDbType _dbType;

        internal QueryParameter(string name, object parameterValue, SqlDbType dbType)
        {
            _name           = name;
            _parameterValue = parameterValue;
            _dbType         = dbType;
        }

        public string           Name           => _name;
        public object           ParameterValue => _parameterValue;
        public SqlDbType        DbType         => _dbType;
    }
}
