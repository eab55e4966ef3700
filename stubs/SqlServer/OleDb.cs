// Stand-in for SQL Server through System.Data.OleDb (provider SQLOLEDB), see README.md: only the
// members that Silver.Application calls; each statement runs on SQLite (SqlServerEngine).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        VarWChar
    }

    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception innerException) : base(message, innerException)
        {
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e.Message, e);
            }
            catch (InvalidOperationException e)
            {
                throw new OleDbException(e.Message, e);
            }
        }
    }

    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder()
        {
        }

        public OleDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }

    public class OleDbConnection : IDisposable
    {
        private SqlServerEngine engine;

        public OleDbConnection(string connectionString)
        {
            engine = new SqlServerEngine(connectionString);
        }

        public string Database
        {
            get { return engine.Catalog; }
        }

        public ConnectionState State
        {
            get { return engine.IsOpen ? ConnectionState.Open : ConnectionState.Closed; }
        }

        internal SqlServerEngine Engine
        {
            get { return engine; }
        }

        public void Open()
        {
            OleDbException.Run(() => { engine.Open(); return true; });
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

    public class OleDbParameter
    {
        public OleDbParameter()
        {
        }

        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbType OleDbType { get; set; }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public new OleDbParameter Add(OleDbParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }
    }

    public class OleDbCommand
    {
        private OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText)
        {
            CommandText = commandText;
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Execute());
        }

        public int ExecuteNonQuery()
        {
            SqliteDataReader reader = Execute();
            if (reader == null)
            {
                return -1;
            }
            using (reader)
            {
                while (OleDbException.Run(() => reader.NextResult()))
                {
                }
                return reader.RecordsAffected;
            }
        }

        private SqliteDataReader Execute()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            }
            // Only the parameters' values reach the engine, in list order, and their OleDbType is
            // not used. The real OLE DB provider also binds by position but uses each parameter's
            // type.
            return OleDbException.Run(() => Connection.Engine.Execute(CommandText, parameters.ConvertAll(p => p.Value)));
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public int FieldCount
        {
            get { return reader == null ? 0 : reader.FieldCount; }
        }

        public object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public bool Read()
        {
            return reader != null && OleDbException.Run(() => reader.Read());
        }

        public string GetName(int ordinal)
        {
            return reader.GetName(ordinal);
        }

        public int GetOrdinal(string name)
        {
            return reader.GetOrdinal(name);
        }

        public object GetValue(int ordinal)
        {
            return SqlServerEngine.FromSqlite(reader, ordinal);
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public bool GetBoolean(int ordinal)
        {
            return (bool)GetValue(ordinal);
        }

        public void Close()
        {
            if (reader != null)
            {
                reader.Dispose();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbDataAdapter
    {
        private OleDbCommand selectCommand;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            selectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public int Fill(DataSet dataSet)
        {
            // The table added here gets the collection's default name, "Table1". Fill in the real
            // library names it "Table".
            DataTable table = dataSet.Tables.Add();
            using (OleDbDataReader reader = selectCommand.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Every column is typed object in this stub. The real Fill gives each column
                    // the .NET type of its field.
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = reader.GetValue(i);
                    }
                    table.Rows.Add(values);
                }
            }
            return table.Rows.Count;
        }
    }
}
