using System;
using System.Data;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.DataReader
{
    /// <summary>
    /// Result form a data reader class like <see cref="DataReader.ObjectReader"/> or 
    /// <see cref="DataReader.ClassReader"/>
    /// </summary>
    public class DataReaderResult
    {
        #region C-TOR
        /// <summary>
        /// Keeps the given table without copying it.
        /// </summary>
        internal DataReaderResult(DataTable resultTable)
        {
            _resultTable = resultTable;
        }
        #endregion

        #region fields
        private readonly DataTable _resultTable;
        #endregion

        #region properties
        /// <summary>
        /// Gets the ADO.NET result table.
        /// </summary>
        /// <value>The result table.</value>
        public DataTable ResultTable
        {
            get { return _resultTable; }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Gets the <see cref="System.Object"/> with the specified value name.
        /// </summary>
        /// <param name="valueName">Name of the column.</param>
        /// <returns></returns>
        public object this[string valueName]
        {
            get
            {
                // first row only
                if ((ResultTable.Rows.Count > 0) && (ResultTable.Columns.Contains(valueName)))
                    return ResultTable.Rows[0][valueName];
                return null;
            }
        }
    
        public int Count
        {
            get
            {
                return ResultTable.Rows.Count;
            }
        }

        /// <summary>
        /// Reads a value by row. An index out of range or an unknown column gives null.
        /// </summary>
        public object this[string valueName, int idx]
        {
            get
            {
                if ((ResultTable.Rows.Count > idx) && (idx >= 0) && (ResultTable.Columns.Contains(valueName)))
                    return ResultTable.Rows[idx][valueName];
                return null;
            }
        }

        #endregion
    }
}
