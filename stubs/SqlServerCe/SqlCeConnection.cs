// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact, not served). The
// database named by "Data Source" is handed on to SQLite:
//  - a file that is an SQLite database is opened as it is;
//  - a file holding SQL text, or, when the named .sdf file is missing, the .sql file beside it
//    (MelnoroDic.sdf -> MelnoroDic.sql), is run into a private in-memory SQLite database, which
//    lives as long as this connection is open. Changes to such a database are not written back.
using System.Data.Common;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private static readonly byte[] SqliteHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private string _connectionString;
        private SqliteConnection _inner;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (State != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection is open.");
                _connectionString = value;
            }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return new SqlCeConnectionStringBuilder(_connectionString ?? string.Empty).DataSource; }
        }

        public override string ServerVersion
        {
            get { return "4.0 (SQLite " + SqliteConnection.SQLiteVersion + ")"; }
        }

        public override ConnectionState State
        {
            get { return _inner == null ? ConnectionState.Closed : _inner.State; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact has one database per file.");
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");

            string path = DataSource;
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("The connection string names no Data Source.");

            string script = null;
            if (File.Exists(path))
            {
                if (!IsSqliteFile(path))
                    script = path;
            }
            else
            {
                string sql = Path.ChangeExtension(path, ".sql");
                if (!File.Exists(sql))
                    throw new FileNotFoundException("The database file cannot be found.", path);
                script = sql;
            }

            var inner = new SqliteConnection(script == null
                ? "Data Source=" + path + ";Version=3;"
                : "Data Source=:memory:;Version=3;");
            // SQLite's Open reads Transaction.Current, which Mono's WCF leaves set on each thread that opened a net.tcp
            // service or client (a TransactionScope of its own, complete, so that Current throws, once that one closes).
            // The program makes no transaction of its own: the database takes part in none.
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                inner.Open();
            try
            {
                if (script != null)
                {
                    using (var command = inner.CreateCommand())
                    {
                        command.CommandText = File.ReadAllText(script, Encoding.UTF8);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                inner.Dispose();
                throw;
            }
            _inner = inner;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_inner == null)
                return;
            _inner.Dispose();
            _inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.Serializable : isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return Inner.CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private SqliteConnection Inner
        {
            get
            {
                if (_inner == null)
                    throw new InvalidOperationException("The connection is not open.");
                return _inner;
            }
        }

        private static bool IsSqliteFile(string path)
        {
            var header = new byte[SqliteHeader.Length];
            using (var stream = File.OpenRead(path))
            {
                if (stream.Read(header, 0, header.Length) != header.Length)
                    return false;
            }
            for (int i = 0; i < header.Length; i++)
                if (header[i] != SqliteHeader[i])
                    return false;
            return true;
        }
    }
}
