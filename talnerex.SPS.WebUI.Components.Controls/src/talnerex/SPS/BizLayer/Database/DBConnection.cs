using System;
using System.Data;
using System.Data.SqlClient;
using talnerex.SPS.Config;

namespace talnerex.SPS.BizLayer.Database
{
    /// <summary>
    /// An open connection to the SPS database (setting "talnerex.SPS.DataLayer-databaseConnectString") for
    /// commands written by hand; closed by Close or Dispose.
    /// </summary>
    public class DBConnection : IDisposable
    {
        private readonly SqlConnection _connection;

        public DBConnection()
        {
            _connection = new SqlConnection(Provider.Settings.GetString("talnerex.SPS.DataLayer-databaseConnectString", string.Empty));
            _connection.Open();
        }

        protected SqlConnection Connection
        {
            get { return _connection; }
        }

        public virtual void Close()
        {
            if (_connection.State != ConnectionState.Closed)
                _connection.Close();
        }

        public void Dispose()
        {
            Close();
            _connection.Dispose();
        }
    }

    /// <summary>Data set of object dialog tabs (rows of SPSContentClassObjectDialogTab in the table ObjectDialogTab).</summary>
    [Serializable]
    public class ObjectDialogDataSet : DataSet
    {
        public ObjectDialogDataSet()
        {
            DataSetName = "ObjectDialogDataSet";
            Tables.Add("ObjectDialogTab");
        }

        public DataTable ObjectDialogTab
        {
            get { return Tables["ObjectDialogTab"]; }
        }
    }
}
