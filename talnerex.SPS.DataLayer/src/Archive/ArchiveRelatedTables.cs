/*
 * Holds a pair of table names: one table and a table related to it.
 */
namespace talnerex.SPS.DataLayer.Archive
{
    public class ArchiveRelatedTables
    {
        public string TableName { get; set; }
        public string RelatedTableName { get; set; }
    }
}
