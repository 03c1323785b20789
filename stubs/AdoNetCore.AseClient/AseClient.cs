// Stand-in for the AdoNetCore.AseClient Sybase ASE client (not served), used by DataProvider's SybaseAseClientDataProvider:
// the types and members it calls. No Sybase server is here: opening a connection fails.
using System.Data;
using StandInDbClient;

namespace AdoNetCore.AseClient
{
    public enum AseDbType { Bit, Char, Date, DateTime, Decimal, Double, Integer, NVarChar, Numeric, Text, VarBinary, VarChar }

    public class AseConnection : StandInConnection
    {
        public AseConnection(string connectionString) : base("Sybase ASE", connectionString) { }

        public new AseTransaction BeginTransaction(IsolationLevel isolationLevel) { return (AseTransaction)base.BeginTransaction(isolationLevel); }
    }

    public class AseCommand : StandInCommand
    {
        public new AseConnection Connection { get { return (AseConnection)DbConnection; } set { DbConnection = value; } }
    }

    public class AseParameter : StandInParameter
    {
        public AseParameter(string name, AseDbType type) { ParameterName = name; AseDbType = type; }

        public AseDbType AseDbType { get; set; }
    }

    public abstract class AseTransaction : System.Data.Common.DbTransaction { }
}
