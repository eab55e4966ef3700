// Stand-in for SQL Server (see README.md): a server is a folder under SILVER_SQLSERVER_DATA, a
// database is a SQLite file in it; each statement is handed to SQLite as it is written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class SqlServerEngine
    {
        private static readonly Regex createDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+(\[(?<name>(?:[^\]]|\]\])+)\]|(?<name>\w+))\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex dropDatabase = new Regex(@"^\s*DROP\s+DATABASE\s+(\[(?<name>(?:[^\]]|\]\])+)\]|(?<name>\w+))\s*;?\s*$", RegexOptions.IgnoreCase);

        private readonly string serverPath;
        private readonly string catalog;
        private SqliteConnection connection;

        public SqlServerEngine(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder() { ConnectionString = connectionString };
            string server = Value(builder, "Data Source", "Server");
            catalog = Value(builder, "Initial Catalog", "Database");
            string data = Environment.GetEnvironmentVariable("SILVER_SQLSERVER_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Path.GetTempPath(), "silver-sqlserver");
            }
            serverPath = Path.Combine(data, server.Length > 0 ? server : "localhost");
        }

        public string Catalog
        {
            get { return catalog; }
        }

        public bool IsOpen
        {
            get { return connection != null; }
        }

        private bool IsMaster
        {
            get { return catalog.Length == 0 || catalog.Equals("master", StringComparison.OrdinalIgnoreCase); }
        }

        public void Open()
        {
            Directory.CreateDirectory(serverPath);
            string file = DatabaseFile(catalog);
            if (!IsMaster && !File.Exists(file))
            {
                throw new InvalidOperationException(string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", catalog));
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder() { Pooling = false };
            // Master is an in-memory SQLite database in this stub, so anything created while
            // connected to master is lost at Close, whereas SQL Server keeps what is created in
            // master.
            builder.DataSource = IsMaster ? ":memory:" : file;
            builder.Mode = IsMaster ? SqliteOpenMode.Memory : SqliteOpenMode.ReadWrite;
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
            if (!IsMaster)
            {
                // the default schema dbo names the catalog itself
                Execute("ATTACH DATABASE '" + file.Replace("'", "''") + "' AS dbo", null).Dispose();
            }
        }

        public void Close()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Runs a statement; positional ? markers take the values in order.
        /// </summary>
        public SqliteDataReader Execute(string statement, IList<object> values)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            }
            // CREATE DATABASE and DROP DATABASE are recognised only on a master connection and
            // only in the bare form the patterns match. SQL Server also runs them from other
            // databases and accepts options such as ON or COLLATE, which here reach SQLite as
            // written.
            if (IsMaster && ServerCommand(statement))
            {
                return null;
            }
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = values != null && values.Count > 0 ? NameMarkers(statement) : statement;
            for (int i = 0; values != null && i < values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + (i + 1), ToSqlite(values[i]));
            }
            return command.ExecuteReader();
        }

        /// <summary>
        /// A value read from SQLite, as SQL Server returns it for the column's declared type.
        /// </summary>
        public static object FromSqlite(SqliteDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            object value = reader.GetValue(ordinal);
            string type = reader.GetDataTypeName(ordinal).ToLowerInvariant();
            int parenthesis = type.IndexOf('(');
            if (parenthesis >= 0)
            {
                type = type.Substring(0, parenthesis).Trim();
            }
            switch (type)
            {
                case "int":
                case "integer":
                case "smallint":
                    // smallint comes back as Int32 in this stub, while SQL Server's client gives
                    // Int16. Types not listed, such as tinyint or decimal, fall to default and
                    // return SQLite's own stored value rather than Byte or Decimal.
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "bigint":
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "uniqueidentifier":
                    return value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
                case "bit":
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                case "datetime":
                case "datetime2":
                case "date":
                    return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
                case "float":
                case "real":
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "text":
                case "ntext":
                    return value.ToString();
                default:
                    return value;
            }
        }

        private static object ToSqlite(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Guid)
            {
                return ((Guid)value).ToString("D").ToUpperInvariant();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return value;
        }

        private static string NameMarkers(string statement)
        {
            StringBuilder sql = new StringBuilder();
            char quote = '\0';
            int marker = 0;
            foreach (char c in statement)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    sql.Append(c);
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                    sql.Append(c);
                }
                else if (c == '[')
                {
                    quote = ']';
                    sql.Append(c);
                }
                else if (c == '?')
                {
                    sql.Append("@p" + (++marker));
                }
                else
                {
                    sql.Append(c);
                }
            }
            return sql.ToString();
        }

        private bool ServerCommand(string statement)
        {
            Match match = createDatabase.Match(statement);
            if (match.Success)
            {
                string name = match.Groups["name"].Value.Replace("]]", "]");
                string file = DatabaseFile(name);
                if (File.Exists(file))
                {
                    throw new InvalidOperationException(string.Format("Database '{0}' already exists. Choose a different database name.", name));
                }
                File.WriteAllBytes(file, new byte[0]);
                return true;
            }
            match = dropDatabase.Match(statement);
            if (match.Success)
            {
                string name = match.Groups["name"].Value.Replace("]]", "]");
                string file = DatabaseFile(name);
                if (!File.Exists(file))
                {
                    throw new InvalidOperationException(string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                }
                File.Delete(file);
                return true;
            }
            return false;
        }

        private string DatabaseFile(string name)
        {
            return Path.Combine(serverPath, name + ".db");
        }

        private static string Value(DbConnectionStringBuilder builder, string key, string alternativeKey)
        {
            object value;
            if (builder.TryGetValue(key, out value) || builder.TryGetValue(alternativeKey, out value))
            {
                return value.ToString();
            }
            return "";
        }
    }
}
