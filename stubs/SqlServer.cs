// Stand-in for SQL Server (none runs here). Each database named by a connection string's Initial
// Catalog is the SQLite file <catalog>.db beside the running program, attached under the name dbo,
// so that dbo.Avaliacao and [dbo].[Avaliacao] reach one table. The SQL written in src/ stays as it
// is: this connection's commands translate its two SQL Server forms (identity key, sp_columns).
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ServiceStack.OrmLite
{
    public static class SqlServerDialect
    {
        public static IOrmLiteDialectProvider Provider { get; } = new SqlServerStandIn();
    }

    class SqlServerStandIn : IOrmLiteDialectProvider
    {
        public IDbConnection CreateConnection(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new SqlServerConnection(Path.Combine(AppContext.BaseDirectory, settings["Initial Catalog"] + ".db"));
        }
    }

    class SqlServerConnection : SqliteConnection
    {
        readonly string file;

        public SqlServerConnection(string file) : base("Data Source=:memory:;Pooling=False")
        {
            this.file = file;
        }

        public override void Open()
        {
            base.Open();
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = "attach database @file as dbo";
                cmd.Parameters.AddWithValue("@file", file);
                cmd.ExecuteNonQuery();
            }
        }

        public override SqliteCommand CreateCommand()
        {
            return new SqlServerCommand { Connection = this };
        }
    }

    class SqlServerCommand : SqliteCommand
    {
        public override string CommandText
        {
            get { return base.CommandText; }
            set
            {
                value = Regex.Replace(value ?? "", @"\bint\s+identity\s+primary\s+key\b", "integer primary key autoincrement", RegexOptions.IgnoreCase);
                base.CommandText = Regex.Replace(value, @"^\s*exec\s+sp_columns\s+@table_name\s*=\s*(@\w+)\s*$", "select name as COLUMN_NAME from pragma_table_info($1)", RegexOptions.IgnoreCase);
            }
        }
    }
}
