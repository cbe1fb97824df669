/*
 * Plain holder for a record count, a page count and the size of the last page.
 */
namespace talnerex.Portal.UI.Controls
{
    public class VirtualRecordCount
    {
        public int RecordCount = 0;
        public int PageCount = 0;
        public int RecordsInLastPage = 0;
    }
}
