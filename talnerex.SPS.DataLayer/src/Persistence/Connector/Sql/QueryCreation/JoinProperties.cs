/*
 * Holds the names for one join, either a table with its NM table or a single column, plus a
 * counter of how often it has been joined.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    class JoinProperties
    {
        private readonly string _sqlTableName;
        private readonly string _sqlNMTableName;
        private readonly string _sqlColumnName;
        private int _joinCount;

        public JoinProperties(string sqlTableName, string sqlNMTableName)
        {
            _sqlTableName = sqlTableName;
            _sqlNMTableName = sqlNMTableName;
            _joinCount = 0;
            _sqlColumnName = null;
        }

        /// <summary>
        /// Column form: the table names stay null and the counter starts at zero.
        /// </summary>
        public JoinProperties(string sqlColumnName)
        {
            _sqlColumnName = sqlColumnName;
        }

        public string SqlTableName => _sqlTableName;

        public string SqlNMTableName => _sqlNMTableName;

        /// <summary>
        /// Returns the count before the increment, so successive calls give 0, 1, 2.
        /// </summary>
        public int JoinCountInc()
        {
            _joinCount++;
            return _joinCount - 1;
        }

        public string SqlColumnName => _sqlColumnName;
    }
}
