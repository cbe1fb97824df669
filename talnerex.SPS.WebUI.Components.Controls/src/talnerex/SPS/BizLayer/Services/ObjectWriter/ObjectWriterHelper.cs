using System;
using System.Data;
using System.Data.SqlClient;
using talnerex.SPS.Config;

namespace talnerex.SPS.BizLayer.Services.ObjectWriter
{
    /// <summary>
    /// The stored state of the object writer's listeners under one id: a row (ID, Data) of the table
    /// ObjectWriterState in the SPS database (created on first use). Reads with GetObjectWriterReader and
    /// ReadObjectWriterData; writes with ResetData, then SaveObjectWriterData to the row GetObjectWriterPtr names.
    /// </summary>
    public class ObjectWriterHelper : IDisposable
    {
        private const string EnsureTableSql = "IF OBJECT_ID(N'dbo.ObjectWriterState') IS NULL CREATE TABLE dbo.ObjectWriterState (ID uniqueidentifier NOT NULL PRIMARY KEY, Data varbinary(max) NULL)";

        private readonly Guid _id;
        private readonly SqlConnection _connection;

        public ObjectWriterHelper(Guid id)
        {
            _id = id;
            _connection = new SqlConnection(Provider.Settings.GetString("talnerex.SPS.DataLayer-databaseConnectString", string.Empty));
            _connection.Open();
            Execute(EnsureTableSql, null);
        }

        /// <summary>A reader on the stored row, or null when nothing is stored under the id.</summary>
        public SqlDataReader GetObjectWriterReader()
        {
            SqlCommand command = CreateCommand("SELECT Data FROM dbo.ObjectWriterState WHERE ID = @ID", null);
            SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow);
            if (reader.HasRows)
                return reader;
            reader.Dispose();
            return null;
        }

        public byte[] ReadObjectWriterData(SqlDataReader reader)
        {
            return reader.Read() && !reader.IsDBNull(0) ? (byte[])reader[0] : null;
        }

        /// <summary>Empties the stored data (the row stays, so SaveObjectWriterData can write it).</summary>
        public void ResetData()
        {
            Execute("IF EXISTS (SELECT 1 FROM dbo.ObjectWriterState WHERE ID = @ID) UPDATE dbo.ObjectWriterState SET Data = NULL WHERE ID = @ID ELSE INSERT INTO dbo.ObjectWriterState (ID, Data) VALUES (@ID, NULL)", null);
        }

        /// <summary>The row the data is written to.</summary>
        public Guid GetObjectWriterPtr()
        {
            return _id;
        }

        public void SaveObjectWriterData(byte[] data, Guid rowId)
        {
            Execute("UPDATE dbo.ObjectWriterState SET Data = @Data WHERE ID = @ID", command =>
            {
                command.Parameters["@ID"].Value = rowId;
                command.Parameters.Add("@Data", SqlDbType.VarBinary, -1).Value = (object)data ?? DBNull.Value;
            });
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        private SqlCommand CreateCommand(string sql, Action<SqlCommand> prepare)
        {
            var command = new SqlCommand(sql, _connection);
            command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier).Value = _id;
            if (prepare != null)
                prepare(command);
            return command;
        }

        private void Execute(string sql, Action<SqlCommand> prepare)
        {
            using (SqlCommand command = CreateCommand(sql, prepare))
                command.ExecuteNonQuery();
        }
    }
}
