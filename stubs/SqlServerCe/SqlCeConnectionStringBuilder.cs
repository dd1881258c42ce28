// Stand-in for System.Data.SqlServerCe.SqlCeConnectionStringBuilder (SQL Server Compact, not
// served): the keys the tree sets, written as a connection string that SqlCeConnection reads.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return TryGetValue("Data Source", out var value) ? Convert.ToString(value) : string.Empty; }
            set { this["Data Source"] = value; }
        }

        /// <summary>Megabytes.</summary>
        public int MaxDatabaseSize
        {
            get { return TryGetValue("Max Database Size", out var value) ? Convert.ToInt32(value) : 256; }
            set { this["Max Database Size"] = value; }
        }

        /// <summary>Kilobytes.</summary>
        public int MaxBufferSize
        {
            get { return TryGetValue("Max Buffer Size", out var value) ? Convert.ToInt32(value) : 640; }
            set { this["Max Buffer Size"] = value; }
        }
    }
}
