/*
 * Holds the settings and size figures for a SQL Server database backup as plain settable
 * properties, with no behaviour.
 */
namespace Valnonex.DataLayer.Common.SqlServer {
  public class BackupOptions {
    public string ConnectionString { get; set; }
    public string Database { get; set; }
    public string BackupSetName { get; set; }
    public string BackupSetDescription { get; set; }
    public string BackupPath { get; set; }
    public long ActualBackupSize { get; set; }
    public long BackupSize { get; set; }
  }
}
