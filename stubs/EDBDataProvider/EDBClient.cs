// Stand-in for EnterpriseDB's .NET client (EDBDataProvider, not served), used by DataProvider's PolarDBOracleProvider:
// the types and members it calls. No EnterpriseDB/PolarDB server is here: opening a connection fails.
using StandInDbClient;

namespace EDBTypes
{
    public enum EDBDbType { Bigint, Binary, Blob, Boolean, Char, Date, DateTime, Double, Float, Integer, Numeric, NVarchar2, Number, Real, VarChar, Varchar }
}

namespace EnterpriseDB.EDBClient
{
    using EDBTypes;

    public class EDBConnection : StandInConnection
    {
        public EDBConnection(string connectionString) : base("EnterpriseDB", connectionString) { }

        public new EDBTransaction BeginTransaction() { return (EDBTransaction)base.BeginTransaction(); }
    }

    public class EDBCommand : StandInCommand
    {
        public new EDBConnection Connection { get { return (EDBConnection)DbConnection; } set { DbConnection = value; } }
    }

    public class EDBParameter : StandInParameter
    {
        public EDBParameter(string name, EDBDbType type) { ParameterName = name; EDBDbType = type; }

        public EDBDbType EDBDbType { get; set; }
    }

    public abstract class EDBTransaction : System.Data.Common.DbTransaction { }
}
