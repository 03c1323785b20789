/*
 * Pairs a table name with its old and new stamp integers.
 */
namespace CommonService.PubData
{
    public class OFFLINE_TABLE
    {
        public string tableName;
        public int stamp_old;
        public int stamp_new;
    }


}
