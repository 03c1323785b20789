// Shared base of the stand-ins for ADO.NET clients of database servers that can't be had here (Oracle,
// EnterpriseDB/PolarDB, Sybase ASE). Commands and parameters hold what they are given; opening a connection
// fails, since no such server runs on this machine. Each client stub derives its own classes from these.
using System;
using System.Data;
using System.Data.Common;

namespace StandInDbClient
{
    public abstract class StandInConnection : DbConnection
    {
        private readonly string _server;
        private ConnectionState _state = ConnectionState.Closed;

        protected StandInConnection(string server, string connectionString)
        {
            _server = server;
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return _server; } }
        public override string ServerVersion { get { return ""; } }
        public override ConnectionState State { get { return _state; } }
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { _state = ConnectionState.Closed; }

        /// <summary>
        /// Open always throws NotSupportedException naming the server, so State never becomes Open;
        /// a real provider's Open connects to its server.
        /// </summary>
        public override void Open()
        {
            throw new NotSupportedException("No " + _server + " server is available on this machine.");
        }

        /// <summary>
        /// Creating a command from the connection throws here, whereas a real provider's
        /// CreateCommand hands back a command tied to that connection; callers build the derived
        /// command classes directly.
        /// </summary>
        protected override DbCommand CreateDbCommand() { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException("No " + _server + " server is available on this machine."); }
    }

    public abstract class StandInCommand : DbCommand
    {
        private readonly DbParameterCollection _parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }
        /// <summary>
        /// Each Execute method opens its connection first and so ends in Open's
        /// NotSupportedException; the 0 and null results below are never reached.
        /// </summary>
        public override int ExecuteNonQuery() { DbConnection.Open(); return 0; }
        public override object ExecuteScalar() { DbConnection.Open(); return null; }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { DbConnection.Open(); return null; }
    }

    public abstract class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public class StandInParameterCollection : DbParameterCollection
    {
        private readonly System.Collections.Generic.List<DbParameter> _items = new System.Collections.Generic.List<DbParameter>();

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return _items; } }
        public override int Add(object value) { _items.Add((DbParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((System.Collections.ICollection)_items).CopyTo(array, index); }
        public override System.Collections.IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return _items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { _items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = value; }
    }
}
