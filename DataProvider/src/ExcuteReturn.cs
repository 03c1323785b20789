/*
 * Carries the results of running a statement: an affected-row count, a DataTable, an object array
 * and an SQL string.
 */
using Exceptions;
using System.Data;

namespace DataProvider
{
    public class ExcuteReturn
    {
        public int EffectRowsCount { get; set; }
        public DataTable ResultDt { get; set; }
        public object[] ResultList { get; set; }
        public string ExcuteSQLFormat { get; set; }
    }
}
