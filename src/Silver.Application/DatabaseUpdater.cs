/*
 * Turns the pending TableModifications on each table of a DatabaseDefinition into SQL Server DDL
 * statements, one per handled modification, and hands each one to ExecuteStatement. UpdateDatabase
 * must run first because it creates the name qualifier that the four statement builders share. It
 * then works table by table in four passes: index drops, column adds, column alters, then index
 * adds. The base class discards the statements; DatabaseUpdateScripter writes them out as a
 * GO-separated script, and DatabaseUpdateExecuter runs each one over OLE DB and collects failures
 * in Errors.
 */
using System;
using System.Text;
using System.IO;
using Silver.Core;
using System.Data.OleDb;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.Application
{
    public class DatabaseUpdaterBase
    {
        /// <summary>
        /// UpdateDatabase creates this for each database from its OleDBType, and the builder
        /// methods read it, so calling a builder directly before UpdateDatabase finds it null.
        /// </summary>
        SQLNameQualifierEx sqlNameQualifier = null;
        /// <summary>
        /// Shared with subclasses. In this code only DatabaseUpdateExecuter adds to it, so runs of
        /// the scripter always report success.
        /// </summary>
        protected Errors errors = new Errors();

        public bool UpdateDatabase(DatabaseDefinition database)
        {
            this.errors.Clear();

            this.sqlNameQualifier = new SQLNameQualifierEx(database.OleDBType);

            foreach (var table in database.TableList)
            {
                // Tables with no queued modifications produce no statements. Each pass below walks
                // the whole list and picks one modifier/target pair. Any other pair, such as a
                // DROP holding a column or an ALTER holding an index, is skipped.
                if (table.TableModifications.Count > 0)
                {
                    // removing indexes first
                    foreach (var mod in table.TableModifications)
                    {
                        if (mod.TableModifier == TableModifier.DROP && mod.Index != null)
                        {
                            this.DropIndex(table, mod.Index);
                        }
                    }

                    // ...then updating the table
                    foreach (var mod in table.TableModifications)
                    {
                        if (mod.TableModifier == TableModifier.ADD && mod.Column != null)
                        {
                            this.AddColumn(table, mod.Column);
                        }
                    }

                    // Alters run after the index drops, so a column whose type changes is no
                    // longer covered by an index that CompareDatabaseDefinition queued for both
                    // DROP and ADD. The last pass then rebuilds that index.
                    foreach (var mod in table.TableModifications)
                    {
                        if (mod.TableModifier == TableModifier.ALTER && mod.Column != null)
                        {
                            this.AlterColumn(table, mod.Column);
                        }
                    }

                    // ...then re-adding and possibly changing indexes
                    foreach (var mod in table.TableModifications)
                    {
                        if (mod.TableModifier == TableModifier.ADD && mod.Index != null)
                        {
                            this.AddIndex(table, mod.Index);
                        }
                    }
                }
            }
            // True when no statement recorded an error. A failed statement does not stop the
            // passes, so later statements still run.
            return this.errors.Count == 0;
        }

        

        /// <summary>
        /// Builds a guarded drop whose IF EXISTS line looks the index up in sys.indexes by its
        /// plain name, so running it after the index is gone does nothing. A primary key is removed
        /// as a constraint, and any other index with DROP INDEX ... ON table.
        /// </summary>
        public void DropIndex(TableDefinition table, IndexDefinition index)
        {
            StringBuilder sb = new StringBuilder();

            string qualifiedTableName = this.sqlNameQualifier.QualifyTableName(table.SchemaName, table.TableName);
            string qualifiedIndexName = this.sqlNameQualifier.QualifyIndexName(index.IndexName);

            // The qualified table name and the plain index name go inside N'...' literals, so any
            // single quote in them is doubled first.
            sb.AppendFormat("IF EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'{0}') AND name = N'{1}')", EscapeLiteral(qualifiedTableName), EscapeLiteral(index.IndexName));
            sb.AppendLine();
            if (index.IsPrimary)
            {
                sb.AppendFormat("ALTER TABLE {0} DROP CONSTRAINT {1}", qualifiedTableName, qualifiedIndexName);
                sb.AppendLine();
            }
            else
            {
                sb.AppendFormat("DROP INDEX {0} ON {1}", qualifiedIndexName, qualifiedTableName);
                sb.AppendLine();
            } 
            this.ExecuteStatement(sb.ToString());
        }

        public void AddIndex(TableDefinition table, IndexDefinition index)
        {
            StringBuilder sb = new StringBuilder();


            string qualifiedTableName = sqlNameQualifier.QualifyTableName(table.SchemaName, table.TableName);
            string qualifiedIndexName = sqlNameQualifier.QualifyIndexName(index.IndexName);

            string unique = index.IsUnique ? "UNIQUE " : "";
            string clustered = index.IsClustered ? "CLUSTERED" : "NONCLUSTERED";

            // A primary key is guarded by is_primary_key rather than by name, so an existing
            // primary key with any name skips this statement. UNIQUE is emitted only for
            // non-primary indexes.
            if (index.IsPrimary)
            {
                sb.AppendFormat("IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'{0}') AND is_primary_key = 1)", EscapeLiteral(qualifiedTableName));
                sb.AppendLine();
                sb.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY {2}", qualifiedTableName, qualifiedIndexName, clustered);
                sb.AppendLine();
            }
            else
            {
                sb.AppendFormat("IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'{0}') AND name = N'{1}')", EscapeLiteral(qualifiedTableName), EscapeLiteral(index.IndexName));
                sb.AppendLine();
                sb.AppendFormat("CREATE {0}{1} INDEX {2} ON {3}", unique, clustered, qualifiedIndexName, qualifiedTableName);
                sb.AppendLine();
            }
            // Keys keep their stored order. For example, Name ascending then Id descending gives
            // (Name ASC, Id DESC) with each name qualified. An index with no keys gets no column
            // list.
            if (index.IndexKeys.Count > 0)
            {
                string comma = "";
                sb.Append("(");
                foreach (var indexKey in index.IndexKeys)
                {
                    sb.Append(comma);
                    sb.Append(sqlNameQualifier.QualifyColumnName(indexKey.ColumnName));
                    sb.Append(indexKey.SortAscending ? " ASC" : " DESC");
                    comma = ", ";
                }
                sb.Append(")");
            }
            sb.AppendLine(" ON [PRIMARY]");
   
            this.ExecuteStatement(sb.ToString());
        }

        /// <summary>
        /// Appends the size suffix, default, identity, ROWGUIDCOL and nullability after the type,
        /// in that order. DefaultValue is read through Length, so it must not be null.
        /// </summary>
        public void AddColumn(TableDefinition table, ColumnDefinition column)
        {
            StringBuilder sb = new StringBuilder();


            string qualifiedTableName = this.sqlNameQualifier.QualifyTableName(table.SchemaName, table.TableName);
            string qualifiedColumnName = this.sqlNameQualifier.QualifyColumnName(column.ColumnName);

            sb.AppendFormat("ALTER TABLE {0} ADD {1} {2}", qualifiedTableName, qualifiedColumnName, column.DataType);

            // MaxLength -1 gives (max) and 50 gives (50). With MaxLength 0, a decimal (matched
            // case-insensitively) with Precision 18 and Scale 2 gives (18,2), and with Scale 0
            // gives (18). Other types with MaxLength 0 get no suffix.
            if (column.MaxLength < 0) sb.Append(" (max)");
            else if (column.MaxLength > 0) sb.Append(" (" + column.MaxLength.ToString() + ")");
            else if (column.Precision > 0 && column.DataType.ToLower() == "decimal")
            {
                if (column.Scale > 0) sb.Append(" (" + column.Precision.ToString() + "," + column.Scale.ToString() + ")");
                else sb.Append(" (" + column.Precision.ToString() + ")");
            }

            // The default text is appended as written, without quoting or escaping.
            if (column.DefaultValue.Length > 0)
            {
                sb.Append(" DEFAULT " + column.DefaultValue);
            }

            // Identity needs a seed of at least 0 and a step of at least 1. Seed 1 and step 1 give
            // IDENTITY(1,1); a negative seed leaves the column without identity.
            if (column.IdentitySeed >= 0 && column.IdentityStep >= 1)
            {
                sb.Append(" IDENTITY(" + column.IdentitySeed.ToString() + "," + column.IdentityStep.ToString() + ")");
            }

            if (column.RowGuidCol) sb.Append(" ROWGUIDCOL");

            if (column.Nullable) sb.Append(" NULL");
            else sb.Append(" NOT NULL");

            sb.AppendLine();

            this.ExecuteStatement(sb.ToString());
        }

        /// <summary>
        /// Emits only type, size, collation and nullability; default, identity and ROWGUIDCOL are
        /// not part of this statement. Collation is read through Length, so it must not be null.
        /// </summary>
        public void AlterColumn(TableDefinition table, ColumnDefinition column)
        {
            StringBuilder sb = new StringBuilder();


            string qualifiedTableName = this.sqlNameQualifier.QualifyTableName(table.SchemaName, table.TableName);
            string qualifiedColumnName = this.sqlNameQualifier.QualifyColumnName(column.ColumnName);

            sb.AppendFormat("ALTER TABLE {0} ALTER COLUMN {1}", qualifiedTableName, qualifiedColumnName);

            sb.Append(column.DataType);

            if (column.MaxLength < 0) sb.Append(" (max)");
            else if (column.MaxLength > 0) sb.Append("(" + column.MaxLength.ToString() + ")");
            else if (column.Precision > 0 && column.DataType.ToLower() == "decimal")
            {
                if (column.Scale > 0) sb.Append(" (" + column.Precision.ToString() + "," + column.Scale.ToString() + ")");
                else sb.Append(" (" + column.Precision.ToString() + ")");
            }

            if (column.Collation.Length > 0) sb.Append(" COLLATE " + column.Collation);

            if (column.Nullable) sb.Append(" NULL");
            else sb.Append(" NOT NULL");

            sb.AppendLine();

            this.ExecuteStatement(sb.ToString());
        }

        /// <summary>
        /// Receives every generated statement. This base version drops it, so a plain
        /// DatabaseUpdaterBase builds statements without any output.
        /// </summary>
        public virtual void ExecuteStatement(string statement) { }

        public Errors Errors { get { return this.errors; } }

        /// <summary>
        /// Doubles single quotes for use inside a SQL string literal, so O'Brien becomes O''Brien.
        /// Null passes through as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }

    public class DatabaseUpdateScripter : DatabaseUpdaterBase
    {
        TextWriter textWriter;

        public DatabaseUpdateScripter(TextWriter textWriter)
        {
            this.textWriter = textWriter;
        }

        /// <summary>
        /// Each statement is followed by a GO batch separator and a blank line. The writer is
        /// flushed after every statement, so the script written so far is already out if a later
        /// step throws.
        /// </summary>
        public override void ExecuteStatement(string statement)
        {
            this.textWriter.WriteLine(statement);
            this.textWriter.WriteLine("GO");
            this.textWriter.WriteLine();
            this.textWriter.Flush();
        }
    }

    public class DatabaseUpdateExecuter : DatabaseUpdaterBase
    {
        private string oleDBConnectionString;
        private string oleDBType;

        public DatabaseUpdateExecuter(string oleDBConnectionString, string oleDBType)
        {
            this.oleDBConnectionString = oleDBConnectionString;
            this.oleDBType = oleDBType;
        }

        /// <summary>
        /// Opens a new connection for each statement. An OleDbException closes the connection if it
        /// is still open and is recorded in Errors instead of thrown, so UpdateDatabase carries on
        /// with the next statement. Other exception types reach the caller.
        /// </summary>
        public override void ExecuteStatement(string statement)
        {
            OleDbConnection con = null;
            try
            {
                con = new OleDbConnection(this.oleDBConnectionString);

                OleDbCommand command = new OleDbCommand(statement, con);
                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Connection.Close();
            }
            catch (OleDbException e)
            {
                if (con != null && con.State == System.Data.ConnectionState.Open) con.Close();
                this.errors.Add(new Error("DatabaseUpdater error: " + e.Message));
            }
        }

    }
}
