/*
 * Names one table to export, plus optional raw WHERE text for its rows.
 */
namespace Valnonex.DataLayer.Common.SqlServer
{
    public class ImportTables
    {
        public string TableName { get; set; }
        public string WhereCondition { get; set; }
    }
}
