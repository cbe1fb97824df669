/*
 * Makes full database backups to a file and restores them through SQL Server Management Objects,
 * reporting progress through an optional percent callback. GetBackupOptions prepares a
 * BackupOptions with a size estimate, a path in the server's default backup directory and a set
 * name built from the database name, the current UTC date and a postfix. CreateBackup writes that
 * backup and then reads the real size from msdb. RestoreDatabase reads the header of the backup
 * file and restores its newest backup set. Each method opens and disposes its own SqlConnection
 * from the connection string.
 */
using System;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Data;

namespace Valnonex.DataLayer.Common.SqlServer
{
    public class SqlBackup
    {

        public  void CreateBackup(BackupOptions options, int timeOut, Action<int> percentCompleted = null)
        {
            using (var conn = new SqlConnection(options.ConnectionString))
            {
                conn.Open();
            // The same timeout is applied to SMO statements here and to the size query below.
            var connection = new ServerConnection(conn) { StatementTimeout = timeOut };
            var server = new Server(connection);
            
           
            var backup = new Backup
            {
                Action = BackupActionType.Database,
                Database = options.Database,
                BackupSetName = options.BackupSetName,
                BackupSetDescription = options.BackupSetDescription,
                LogTruncation = BackupTruncateLogType.Truncate,
                Incremental = false
            };

            backup.Devices.AddDevice(options.BackupPath, DeviceType.File);
            // Initialize set to true makes the backup overwrite existing backup sets in the file
            // instead of appending to them.
            backup.Initialize = true;

            // Kept in a variable so the same delegate can be removed in finally; a null callback
            // means progress is ignored.
            PercentCompleteEventHandler progressHandler = (sender, e) => percentCompleted?.Invoke(e.Percent);
            try
            {
                backup.PercentComplete += progressHandler;
                backup.SqlBackup(server);
            }
            finally
            {
                backup.PercentComplete -= progressHandler;
            }

            // Reads the size of the newest backup set with this name and database in kilobytes;
            // for example, 10485760 bytes gives 10240.0.
            using (var command = new SqlCommand("select top 1 backup_size/1024.0 from msdb..backupset\r\n" +
              "where name=@backupSetName AND database_name = @database\r\n" +
              "order by backup_start_date desc", conn) { CommandTimeout = timeOut })
            {
                // Null names are sent as empty strings.
                command.Parameters.AddWithValue("@backupSetName", options.BackupSetName ?? string.Empty);
                command.Parameters.AddWithValue("@database", options.Database ?? string.Empty);
                var value = command.ExecuteScalar();
                // With no matching row ExecuteScalar gives null and the estimate from BackupSize
                // is kept; a decimal result is truncated, so 10240.5 becomes 10240.
                options.ActualBackupSize = value is decimal ? (long)(decimal)value : options.BackupSize;
            }
            }
        }

        public BackupOptions GetBackupOptions(string connectionString, string database, string postFix)
        {
            var options = new BackupOptions {ConnectionString = connectionString, Database = database};
            
            using (var connection = new SqlConnection(options.ConnectionString))
            {
                connection.Open();
                var server = new Server(new ServerConnection(connection));
                var dbInfo = server.Databases[options.Database];
                if (dbInfo == null) throw new Exception("Database " + options.Database + " does not exists on " + server.Name + ".");
                // Data and index space are added and truncated to int as the estimated backup
                // size.
                options.BackupSize = (int) (dbInfo.DataSpaceUsage + dbInfo.IndexSpaceUsage);
                // For database "Shop" and postfix "v2" the file name is
                // "Shop_<dd.MM.yyyy>_UpdateTo_v2.bak"; the set name is the same without ".bak".
                options.BackupPath = System.IO.Path.Combine(server.BackupDirectory, string.Format("{0}_{1:dd.MM.yyyy}_UpdateTo_{2}.bak", options.Database, DateTime.UtcNow, postFix));
                options.BackupSetName = string.Format("{0}_{1:dd.MM.yyyy}_UpdateTo_{2}", options.Database, DateTime.UtcNow, postFix);
                return options;
            }
        }

        public  void RestoreDatabase(BackupOptions options, int timeOut, Action<int> percentCompleted = null, Action<string> writeError = null)
        {
            using (var conn = new SqlConnection(options.ConnectionString))
            {
                conn.Open();
                ServerConnection connection = new ServerConnection(conn) { StatementTimeout = timeOut };
                Server server = new Server(connection);

                // NoRecovery starts as true so a base backup can be restored first, leaving the
                // database open to a later restore.
                Restore restore = new Restore {ReplaceDatabase = true, NoRecovery = true, Action = RestoreActionType.Database, Database = options.Database};

                restore.Devices.AddDevice(options.BackupPath, DeviceType.File);

                var backupHeader = restore.ReadBackupHeader(server);
                if (backupHeader.Rows.Count == 0)
                {
                    // Returns without throwing; the failure is reported only through writeError,
                    // so with a null callback nothing reports it.
                    writeError?.Invoke("Database \"" + options.Database + "\" cannot be restored as backup not found at device \"" + options.BackupPath + "\"");
                    return;
                }

                // Sorts the backup sets newest first, so dv[0] is the latest set in the file.
                var dv = new DataView(backupHeader, "", "BackupStartDate DESC", DataViewRowState.CurrentRows);

                PercentCompleteEventHandler progressHandler = (sender, e) => percentCompleted?.Invoke(e.Percent);
                try
                {
                    restore.PercentComplete += progressHandler;
                    if (Convert.ToInt32(dv[0]["BackupType"]) == 5) // It is an incremental backup
                    {
                        // Picks the newest set with BackupType 1 as the base to restore before the
                        // newer set.
                        var dv2 = new DataView(backupHeader, "BackupType = 1", "BackupStartDate DESC", DataViewRowState.CurrentRows);

                        if (dv2.Count > 0)
                        {
                            restore.FileNumber = Convert.ToInt32(dv2[0]["Position"]);
                            // Ends other sessions on the database so the restore can run.
                            server.KillAllProcesses(options.Database);
                            restore.SqlRestore(server);
                        }
                        else
                        {
                            writeError?.Invoke("The base database backup for incremental backup for Database \"" + options.Database + "\" cannot be found at device \"" + options.BackupPath + "\"");
                            return;
                        }
                    }

                    // The newest set is restored last with NoRecovery off, which brings the
                    // database online; for sets at positions 1 (type 1) and 2 (type 5), position 1
                    // is restored first and position 2 second.
                    restore.FileNumber = Convert.ToInt32(dv[0]["Position"]);
                    server.KillAllProcesses(options.Database);
                    restore.NoRecovery = false;
                    restore.SqlRestore(server);
                }
                finally
                {
                    restore.PercentComplete -= progressHandler;
                }

                
            }
        }
    }
}
