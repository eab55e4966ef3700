// Stand-in for SQL Server through Microsoft.Data.SqlClient, see README.md: only the members that
// Silver.Application calls; each statement runs on SQLite (SqlServerEngine).
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace Microsoft.Data.SqlClient
{
    public class SqlException : DbException
    {
        /// <summary>
        /// Public here; the library's SqlException has no public constructor.
        /// </summary>
        public SqlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
            catch (InvalidOperationException e)
            {
                throw new SqlException(e.Message, e);
            }
        }
    }

    /// <summary>
    /// Empty in this stub; the library class adds typed properties such as DataSource and
    /// InitialCatalog.
    /// </summary>
    public class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
    }

    public class SqlConnection : IDisposable
    {
        private SqlServerEngine engine;

        public SqlConnection(string connectionString)
        {
            engine = new SqlServerEngine(connectionString);
        }

        internal SqlServerEngine Engine
        {
            get { return engine; }
        }

        public void Open()
        {
            SqlException.Run(() => engine.Open());
        }

        public void Close()
        {
            engine.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class SqlCommand
    {
        private string commandText;
        private SqlConnection connection;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            int affected = -1;
            SqlException.Run(() =>
            {
                SqliteDataReader reader = connection.Engine.Execute(commandText, null);
                if (reader != null)
                {
                    using (reader)
                    {
                        while (reader.NextResult())
                        {
                        }
                        affected = reader.RecordsAffected;
                    }
                }
            });
            return affected;
        }
    }
}
