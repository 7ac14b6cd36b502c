/*
 * Plain data holder: an echo number, two record counts and rows of string cells.
 */
namespace SlamCms.Common
{
    public class DataTablesServiceResponse
    {
        public int sEcho;
        public int iTotalRecords;
        public int iTotalDisplayRecords;
        public System.Collections.Generic.IEnumerable<string[]> aaData;
    }
}
