// Stand-in for Oracle's ODP.NET managed client (Oracle.ManagedDataAccess, not served for net48): the types and
// members that DataProvider's OracleDataProvider calls. No Oracle server is here: opening a connection fails.
using StandInDbClient;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Blob, Byte, Char, Clob, Date, Decimal, Double, Int32, Int64, Raw, TimeStamp, Varchar2 }

    public class OracleConnection : StandInConnection
    {
        public OracleConnection(string connectionString) : base("Oracle", connectionString) { }

        public new OracleTransaction BeginTransaction() { return (OracleTransaction)base.BeginTransaction(); }
    }

    public class OracleCommand : StandInCommand
    {
        public int ArrayBindCount { get; set; }
        public bool BindByName { get; set; }
        public new OracleConnection Connection { get { return (OracleConnection)DbConnection; } set { DbConnection = value; } }
    }

    public class OracleParameter : StandInParameter
    {
        public OracleParameter(string name, OracleDbType type) { ParameterName = name; OracleDbTypeEx = type; }

        public OracleDbType OracleDbTypeEx { get; set; }
    }

    public abstract class OracleTransaction : System.Data.Common.DbTransaction { }
}
