/*
 * Covers the database schema handling from reading through to applying changes. A definition is
 * read from the starter template's XML, written back with SaveXml and read again. SolutionUpdater
 * compares it against an edited copy, DatabaseUpdateScripter turns the result into SQL text, and
 * DatabaseUpdateExecuter runs changes against a live server. Compare loads the same file twice and
 * lets each test edit only the solution copy. It returns that copy with the TableModifications the
 * comparison attached to each table. The modifications describe how to bring the solution back to
 * the template, so their columns and indexes carry the template's values.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Silver.Application.Tests
{
    public class DatabaseSchemaTests
    {
        /// <summary>
        /// The schema file is parsed again on every Load, so the template and the solution never
        /// share objects and an edit to one cannot appear in the other.
        /// </summary>
        private static readonly string SchemaFile = Path.Combine(Sample.Root, "app", "Templates", "Starter", "DatabaseSchema_Data.xml");

        private static DatabaseDefinition Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return new DatabaseDefinition(doc.DocumentElement);
        }

        private static TableDefinition Table(DatabaseDefinition definition, string tableName)
        {
            // String equality here is case-sensitive, and Find returns null when no table matches,
            // so a misspelled name fails later with a NullReferenceException rather than here.
            return definition.TableList.Find(p => p.TableName == tableName);
        }

        private static List<string> Modifications(TableDefinition table)
        {
            // Turns each modification into "MODIFIER name", using the column name when the
            // modification has a column and the index name otherwise. For example, an ALTER of the
            // DepartmentID column becomes "ALTER DepartmentID". The list keeps the order the
            // comparison produced, which the tests pin exactly.
            return table.TableModifications.Select(p => p.TableModifier + " " + (p.Column != null ? p.Column.ColumnName : p.Index.IndexName)).ToList();
        }

        /// <summary>
        /// Compares the sample schema (the template) with a changed copy of it (the solution).
        /// </summary>
        private static DatabaseDefinition Compare(Action<DatabaseDefinition> changeSolution)
        {
            SolutionDatabases templateDatabases = new SolutionDatabases();
            templateDatabases.DatabaseDefinitions.Add(Load(SchemaFile));
            SolutionDatabases solutionDatabases = new SolutionDatabases();
            solutionDatabases.DatabaseDefinitions.Add(Load(SchemaFile));
            // Only the solution copy is edited, so every modification the comparison reports comes
            // from this edit.
            changeSolution(solutionDatabases.DatabaseDefinitions[0]);

            // The comparison returns true even when differences exist; the differences land in
            // each solution table's TableModifications.
            Assert.True(new SolutionUpdater(templateDatabases).CompareDatabaseDefinitions(solutionDatabases));
            return solutionDatabases.DatabaseDefinitions[0];
        }

        private static DatabaseDefinition CompareSampleChanges()
        {
            return Compare(solution =>
            {
                TableDefinition employees = Table(solution, "Employees");
                // Removing a column, narrowing a key column's type and dropping every index of
                // another table exercise column add, column alter, index rebuild and primary key
                // add in one comparison.
                employees.Columns.RemoveAll(p => p.ColumnName == "Started");
                employees.Columns.Find(p => p.ColumnName == "DepartmentID").DataType = "smallint";
                Table(solution, "Departments").Indexes.Clear();
            });
        }

        [Fact]
        public void SchemaWrittenBySaveXmlReadsBackEqual()
        {
            DatabaseDefinition definition = Load(SchemaFile);
            string file = Path.Combine(Sample.NewFolder(), "DatabaseSchema_Copy.xml");

            Assert.True(definition.SaveXml(file));
            DatabaseDefinition copy = Load(file);

            Assert.Empty(copy.Errors);
            Assert.Equal(new[] { "Data", "MSSQLSERVER", "Silver_Starter" }, new[] { copy.Identifier, copy.OleDBType, copy.DatabaseName });
            Assert.Equal(new[] { "Departments", "Employees" }, copy.TableList.Select(p => p.TableName));
            foreach (TableDefinition table in definition.TableList)
            {
                TableDefinition copyTable = Table(copy, table.TableName);
                Assert.Equal("dbo", copyTable.SchemaName);
                // The lists are compared element by element with each definition's own equality,
                // so every column and index attribute must survive the round trip, not just the
                // names.
                Assert.Equal(table.Columns, copyTable.Columns);
                Assert.Equal(table.Indexes, copyTable.Indexes);
            }
            ColumnDefinition salary = Table(copy, "Employees").Columns.Find(p => p.ColumnName == "Salary");
            Assert.Equal(new object[] { "decimal", 18, 2, "((0))", false }, new object[] { salary.DataType, salary.Precision, salary.Scale, salary.DefaultValue, salary.Nullable });
            ColumnDefinition departmentID = Table(copy, "Departments").Columns[0];
            Assert.Equal(new[] { 1, 1 }, new[] { departmentID.IdentitySeed, departmentID.IdentityStep });
            Assert.Equal(-1, Table(copy, "Departments").Columns[2].MaxLength);
            Assert.Equal("PK_Employees", Table(copy, "Employees").PrimaryKey.IndexName);
            Assert.False(Table(copy, "Employees").Indexes[1].IndexKeys[1].SortAscending);
        }

        [Fact]
        public void ComparisonGivesTheModificationsOfEachTable()
        {
            DatabaseDefinition solution = CompareSampleChanges();

            // Removing Started gives ADD Started, and narrowing DepartmentID gives ALTER
            // DepartmentID. Because DepartmentID is a key of IX_Employees_Department, that index
            // is also dropped and added again. Departments lost every index, so its primary key is
            // added back.
            Assert.Equal(new[] { "ADD IX_Employees_Department", "DROP IX_Employees_Department", "ALTER DepartmentID", "ADD Started" }, Modifications(Table(solution, "Employees")));
            // The ALTER carries the template column's int, not the solution's smallint: the
            // modification describes the target state.
            Assert.Equal("int", Table(solution, "Employees").TableModifications[2].Column.DataType);
            Assert.Equal(new[] { "ADD PK_Departments" }, Modifications(Table(solution, "Departments")));
        }

        [Fact]
        public void EqualDefinitionsGiveNoModifications()
        {
            // An edit that changes nothing must leave every table's modification list empty.
            DatabaseDefinition solution = Compare(p => { });

            Assert.All(solution.TableList, p => Assert.Empty(p.TableModifications));
        }

        [Fact]
        public void IndexIsRecreatedOnceWhenTwoOfItsColumnsChangeType()
        {
            DatabaseDefinition solution = Compare(p =>
            {
                Table(p, "Employees").Columns.Find(q => q.ColumnName == "DepartmentID").DataType = "smallint";
                Table(p, "Employees").Columns.Find(q => q.ColumnName == "Name").DataType = "varchar";
            });

            // Both changed columns are keys of the same index, yet the index appears only once as
            // ADD and once as DROP, ahead of the two ALTERs.
            Assert.Equal(new[] { "ADD IX_Employees_Department", "DROP IX_Employees_Department", "ALTER Name", "ALTER DepartmentID" }, Modifications(Table(solution, "Employees")));
        }

        [Fact]
        public void IndexWhoseKeyColumnChangesIsDroppedAndAddedAgain()
        {
            DatabaseDefinition solution = Compare(p => Table(p, "Employees").Columns.Find(q => q.ColumnName == "Name").MaxLength = 80);

            TableDefinition employees = Table(solution, "Employees");
            // A length-only change orders the entries differently from a type change: the ALTER
            // comes first, then the index DROP and ADD.
            Assert.Equal(new[] { "ALTER Name", "DROP IX_Employees_Department", "ADD IX_Employees_Department" }, Modifications(employees));
            // The re-added index equals the solution's index in value but is a separate instance.
            Assert.Equal(employees.Indexes[1], employees.TableModifications[2].Index);
            Assert.NotSame(employees.Indexes[1], employees.TableModifications[2].Index);

            // an index whose keys differ from the template's, with no column altered
            solution = Compare(p => Table(p, "Employees").Indexes[1].IndexKeys.RemoveAt(1));
            Assert.Equal(new[] { "DROP IX_Employees_Department", "ADD IX_Employees_Department" }, Modifications(Table(solution, "Employees")));

            // a column whose collation differs from the template's
            solution = Compare(p => Table(p, "Departments").Columns[1].Collation = "Latin1_General_BIN");
            // A collation difference alone is enough to produce an ALTER of the column.
            Assert.Equal(new[] { "ALTER Name" }, Modifications(Table(solution, "Departments")));
            StringWriter writer = new StringWriter();
            new DatabaseUpdateScripter(writer).UpdateDatabase(solution);
            // The scripted ALTER uses the template's collation, not the solution's
            // Latin1_General_BIN, in line with modifications carrying the template's values.
            Assert.Contains("ALTER COLUMN [Name]nvarchar(50) COLLATE Latin1_General_CI_AS NOT NULL", writer.ToString());
        }

        [Fact]
        public void ScripterWritesEachTableDropsThenColumnsThenIndexes()
        {
            StringWriter writer = new StringWriter();

            Assert.True(new DatabaseUpdateScripter(writer).UpdateDatabase(CompareSampleChanges()));

            // Splits the script into batches on each GO line, trims them and drops empty pieces,
            // so each array entry is one statement.
            string[] statements = writer.ToString().Split("GO" + Environment.NewLine).Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            // Departments comes before Employees, following TableList order. Within Employees the
            // script writes the index DROP first, then the column ADD and ALTER, then the index
            // CREATE, which is not the order held in TableModifications. The primary key add,
            // index drop and index create are each guarded by a check on sys.indexes.
            Assert.Equal(new[]
            {
                "IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[Departments]') AND is_primary_key = 1)" + Environment.NewLine +
                "ALTER TABLE [dbo].[Departments] ADD CONSTRAINT [PK_Departments] PRIMARY KEY CLUSTERED" + Environment.NewLine +
                "([DepartmentID] ASC) ON [PRIMARY]",
                "IF EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[Employees]') AND name = N'IX_Employees_Department')" + Environment.NewLine +
                "DROP INDEX [IX_Employees_Department] ON [dbo].[Employees]",
                "ALTER TABLE [dbo].[Employees] ADD [Started] datetime NULL",
                "ALTER TABLE [dbo].[Employees] ALTER COLUMN [DepartmentID]int NULL",
                "IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[Employees]') AND name = N'IX_Employees_Department')" + Environment.NewLine +
                "CREATE NONCLUSTERED INDEX [IX_Employees_Department] ON [dbo].[Employees]" + Environment.NewLine +
                "([DepartmentID] ASC, [Name] DESC) ON [PRIMARY]"
            }, statements);
        }

        [Fact]
        public void ExecuterUpdatesTheDatabaseOnTheStandIn()
        {
            // A fresh database name per run, 32 hex digits from the N format, so a run does not
            // collide with databases left by earlier runs.
            string database = "Updater_" + Guid.NewGuid().ToString("N");
            // With a script given, CreateDatabase never reads the folder, so null is allowed here.
            // The table gets one row so the added column can be checked against existing data.
            Sample.CreateDatabase(null, database, "CREATE TABLE [dbo].[Employees] ([EmployeeID] int NOT NULL PRIMARY KEY, [Name] nvarchar(100) NULL); INSERT INTO [dbo].[Employees] VALUES (1, 'Ann')");

            string connectionString = "Provider=SQLOLEDB;Data Source=localhost;Integrated Security=SSPI;Initial Catalog=" + database;
            DatabaseDefinition definition = new DatabaseDefinition("Data", connectionString, "MSSQLSERVER");
            TableDefinition table = new TableDefinition() { SchemaName = "dbo", TableName = "Employees" };
            // The definition holds only this one modification, and the column sets no Nullable
            // value. The read below expects the existing row's Email to be NULL.
            table.TableModifications.Add(new TableModification(TableModifier.ADD, new ColumnDefinition() { ColumnName = "Email", DataType = "nvarchar", MaxLength = 200 }));
            definition.TableList.Add(table);
            DatabaseUpdateExecuter executer = new DatabaseUpdateExecuter(connectionString, "MSSQLSERVER");

            Assert.True(executer.UpdateDatabase(definition));

            OleDbConnection oleDbConnection = new OleDbConnection(connectionString);
            oleDbConnection.Open();
            OleDbCommand query = new OleDbCommand("SELECT [Name], [Email] FROM [dbo].[Employees] WHERE [EmployeeID] = ?", oleDbConnection);
            query.Parameters.Add(new OleDbParameter("@EmployeeID", OleDbType.VarWChar) { Value = 1 });
            OleDbDataReader reader = query.ExecuteReader();
            Assert.True(reader.Read());
            Assert.Equal("Ann", reader["Name"]);
            Assert.True(reader.IsDBNull(1));
            reader.Close();
            oleDbConnection.Close();

            table.TableModifications.Clear();
            // Dropping an index the table does not have makes UpdateDatabase return false and
            // record exactly one error whose message starts with the DatabaseUpdater prefix.
            table.TableModifications.Add(new TableModification(TableModifier.DROP, new IndexDefinition() { IndexName = "IX_Employees_Name" }));
            Assert.False(executer.UpdateDatabase(definition));
            Assert.StartsWith("DatabaseUpdater error: ", Assert.Single(executer.Errors).Message);

            // The test expects reading the definition from the live database to fail with an
            // OleDbException carrying this message.
            Assert.Contains("no such column: int", Assert.Throws<OleDbException>(() => definition.LoadDefinition()).Message);

            // the object names can not be read: the scripts that are there stay
            string scripts = Sample.NewFolder();
            File.WriteAllText(Path.Combine(scripts, "Data_Employees_table.sql"), "");
            definition.OnDeletedScript += (sender, e) => { };
            definition.ExportCreateScripts(scripts);
            Assert.True(File.Exists(Path.Combine(scripts, "Data_Employees_table.sql")));
        }
    }
}
