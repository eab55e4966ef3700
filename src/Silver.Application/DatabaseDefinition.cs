/*
 * Reads a SQL Server database's schema over OLE DB into table, column and index definitions, saves
 * and restores that schema as XML, and exports per-object SQL scripts to a directory.
 * LoadDefinition fills the shared table list using the private query builders, and Write and
 * SaveXml serialize the list in the same shape that the XmlNode constructor reads back.
 * ExportCreateScripts lists object names per sysobjects type through GetObjectNames, removes stale
 * script files, and then writes one script per object, raising events before and after each file.
 * Failures from every step go into one Errors collection instead of propagating.
 * SilverOleDbDataReader wraps a data reader so that missing or NULL columns come back as default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Xml;
using Silver.Core;
using Silver.BusinessEntities;

namespace Silver.Application
{
    public class DatabaseDefinition
    {
        /// <summary>
        /// Raised for each object before its script is written; a handler may change ObjectFileName
        /// on the event args to rename the file, or set it empty to skip the object.
        /// </summary>
        public event DatabaseDefinitionEventHandler OnSelectedScript;
        /// <summary>
        /// Raised after a script file has been written, with the same event args instance that
        /// OnSelectedScript received.
        /// </summary>
        public event DatabaseDefinitionEventHandler OnCreatedScript;
        /// <summary>
        /// Raised before each stale script file is deleted; stale-file cleanup only runs when at
        /// least one handler is attached.
        /// </summary>
        public event DatabaseDefinitionEventHandler OnDeletedScript;

        #region Private fields

        private string identifier = "";
        /// <summary>
        /// Used by LoadDefinition, GetObjectNames and every script query; Write does not save it,
        /// so a definition read back from XML has an empty connection string.
        /// </summary>
        private string connectionString = "";
        private string oleDBType = "";
        private string databaseName = "";
        /// <summary>
        /// Holds the SERVERPROPERTY EngineEdition value; it stays 0 until LoadDefinition reads it,
        /// and EngineEditionName maps 0 to "Unknown".
        /// </summary>
        private int engineEdition = 0;
        /// <summary>
        /// Filled by the XML constructor or by LoadDefinition, which appends to whatever the list
        /// already holds rather than replacing it.
        /// </summary>
        private List<TableDefinition> tables = new List<TableDefinition>();
        /// <summary>
        /// Shared by every operation and only ever added to here, so it accumulates messages across
        /// calls.
        /// </summary>
        private Errors errors = new Errors();

        #endregion

        #region Constructors

        public DatabaseDefinition()
        {
        }

        /// <summary>
        /// Only stores the settings; call LoadDefinition to read the schema.
        /// </summary>
        public DatabaseDefinition(string identifier, string connectionString, string oleDBType)
        {
            this.identifier = identifier;
            this.connectionString = connectionString;
            this.oleDBType = oleDBType;
        }

        /// <summary>
        /// Reads the attributes and Tables/Table children that Write produces; a null node leaves
        /// an empty definition.
        /// </summary>
        public DatabaseDefinition(XmlNode nodConfig)
        {
            if (nodConfig != null)
            {
                try
                {
                    // A missing attribute throws a NullReferenceException, which is recorded as an
                    // error; attributes read before the failure keep their values.
                    identifier = nodConfig.Attributes["identifier"].Value;
                    oleDBType = nodConfig.Attributes["oleDBType"].Value;
                    databaseName = nodConfig.Attributes["databaseName"].Value;
                }
                catch (Exception e)
                {
                    errors.Add(new Error("Error reading DatabaseSchema attributes: " + e.Message));
                }

                // Tables are still read even when the attribute step failed.
                XmlNodeList nodTables = nodConfig.SelectNodes("Tables/Table");
                foreach(XmlNode nodTable in nodTables)
                {
                    tables.Add(new TableDefinition(nodTable));
                }
            }
        
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only acts when oleDBType is SQL Server; for any other type nothing is loaded and the
        /// result only reflects errors already recorded. Connection or query failures are not
        /// caught here and reach the caller.
        /// </summary>
        public bool LoadDefinition()
        {
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                using OleDbConnection connection = new OleDbConnection(connectionString);
                // Taken from the connection string before Open, and then used to filter the tables
                // and columns queries by catalog.
                databaseName = connection.Database;
                connection.Open();

                SilverQueryBuilder builderDatabase = BuildDatabaseQuery(oleDBType, connection.Database);
                SilverQueryBuilder builderTables = BuildTablesQuery(oleDBType, connection.Database);
                // The placeholder names are passed in so that the builders add parameter
                // predicates instead of ORDER BY clauses; their values are set per table further
                // down.
                SilverQueryBuilder builderColumns = BuildColumnsQuery(oleDBType, connection.Database, "@SchemaName", "@TableName");
                SilverQueryBuilder builderIndexes = BuildIndexesQuery(oleDBType, connection.Database, "@SchemaName", "@TableName");

                OleDbCommand databaseCommand = new OleDbCommand(builderDatabase.SQL, connection);

                OleDbCommand tablesCommand = new OleDbCommand(builderTables.SQL, connection);

                OleDbCommand columnsCommand = new OleDbCommand(builderColumns.SQL, connection);
                // These initial values are overwritten with each table's schema and name before
                // every execution.
                OleDbParameter parameterColumnSchemaName = new OleDbParameter()
                {
                    OleDbType = System.Data.OleDb.OleDbType.VarWChar,
                    ParameterName = "@SchemaName",
                    Value = "dbo"
                };
                OleDbParameter parameterColumnTableName = new OleDbParameter()
                {
                    OleDbType = System.Data.OleDb.OleDbType.VarWChar,
                    ParameterName = "@TableName",
                    Value = ""
                };
                // OLE DB binds parameters by position, so schema is added before table to match
                // the order in which BuildColumnsQuery appends its predicates; the index
                // parameters follow the same order.
                columnsCommand.Parameters.Add(parameterColumnSchemaName);
                columnsCommand.Parameters.Add(parameterColumnTableName);

                OleDbCommand indexesCommand = new OleDbCommand(builderIndexes.SQL, connection);
                OleDbParameter parameterIndexSchemaName = new OleDbParameter()
                {
                    OleDbType = System.Data.OleDb.OleDbType.VarWChar,
                    ParameterName = "@SchemaName",
                    Value = "dbo"
                };
                OleDbParameter parameterIndexTableName = new OleDbParameter()
                {
                    OleDbType = System.Data.OleDb.OleDbType.VarWChar,
                    ParameterName = "@TableName",
                    Value = ""
                };
                indexesCommand.Parameters.Add(parameterIndexSchemaName);
                indexesCommand.Parameters.Add(parameterIndexTableName);

                OleDbDataReader databaseReader = databaseCommand.ExecuteReader();
                if (databaseReader.Read())
                {
                    // The direct int cast works because the query wraps SERVERPROPERTY in
                    // CONVERT(int, ...); the raw property value would not be an int.
                    engineEdition = (int)databaseReader["EngineEdition"];
                }
                databaseReader.Close();

                // For each base table, the columns and indexes commands are re-run with that
                // table's schema and name.
                OleDbDataReader tablesReader = tablesCommand.ExecuteReader();
                while (tablesReader.Read())
                {
                    TableDefinition newTable = new TableDefinition();
                    newTable.SchemaName = tablesReader["SchemaName"].ToString();
                    newTable.TableName = tablesReader["TableName"].ToString();

                    // Both parameter values must be updated before ExecuteReader, or the previous
                    // table's columns would be returned.
                    parameterColumnSchemaName.Value = newTable.SchemaName;
                    parameterColumnTableName.Value = newTable.TableName;

                    OleDbDataReader columnsReader = columnsCommand.ExecuteReader();
                    while (columnsReader.Read())
                    {
                        // The wrapper turns NULL or missing columns into "", 0 or false, so
                        // non-character columns get MaxLength 0 and non-identity columns get
                        // IdentitySeed and IdentityStep 0.
                        SilverOleDbDataReader reader = new SilverOleDbDataReader(columnsReader);
                        ColumnDefinition newColumn = new ColumnDefinition();

                        newColumn.ColumnName = reader.GetString("ColumnName");
                        newColumn.DataType = reader.GetString("DataType");
                        newColumn.MaxLength = reader.GetInt("MaxLength");
                        newColumn.Precision = reader.GetInt("Precision");
                        newColumn.Scale = reader.GetInt("Scale");
                        // The query returns IsNullable as 1 or 0, and any nonzero value means
                        // nullable.
                        newColumn.Nullable = reader.GetInt("IsNullable") != 0;
                        newColumn.DefaultValue = reader.GetString("DefaultValue");
                        newColumn.Collation = reader.GetString("CollationName");
                        newColumn.IdentitySeed = reader.GetInt("IdentitySeed");
                        newColumn.IdentityStep = reader.GetInt("IdentityStep");
                        newColumn.RowGuidCol = reader.GetBoolean("IsRowguidcol");

                        newTable.Columns.Add(newColumn);
                    }
                    columnsReader.Close();

                    parameterIndexSchemaName.Value = newTable.SchemaName;
                    parameterIndexTableName.Value = newTable.TableName;
                    // The query returns one row per key column, so an index over N columns arrives
                    // as N rows.
                    OleDbDataReader indexesReader = indexesCommand.ExecuteReader();
                    while (indexesReader.Read())
                    {
                        SilverOleDbDataReader indexReader = new SilverOleDbDataReader(indexesReader);

                        // Rows are grouped by index name: for an index IX_A on (X, Y), the first
                        // row creates the IndexDefinition with its flags and the second finds it,
                        // so both rows add keys to the same index in index_column_id order.
                        IndexDefinition foundIndex = newTable.Indexes.Find(p => p.IndexName == indexReader.GetString("IndexName"));
                        if (foundIndex == null)
                        {
                            foundIndex = new IndexDefinition();
                            foundIndex.IndexName = indexReader.GetString("IndexName");
                            foundIndex.IsPrimary = indexReader.GetBoolean("IsPrimaryKey");
                            foundIndex.IsUnique = indexReader.GetBoolean("IsUnique");
                            // IsClustered comes back as a computed 0 or 1 integer, unlike the bit
                            // columns read with GetBoolean.
                            foundIndex.IsClustered = indexReader.GetInt("IsClustered") != 0;

                            newTable.Indexes.Add(foundIndex);
                        }

                        IndexKeyDefinition newKey = new IndexKeyDefinition();
                        newKey.ColumnName = indexReader.GetString("ColumnName");
                        newKey.SortDescending = indexReader.GetBoolean("IsDescending");

                        foundIndex.IndexKeys.Add(newKey);
                    }
                    indexesReader.Close();

                    // The table is added only after its columns and indexes have been loaded.
                    tables.Add(newTable);
                }
                tablesReader.Close();

                connection.Close();
            }

            // Returns true only when the shared error list is empty, so errors recorded by earlier
            // calls also make this return false.
            return errors.Count == 0;
        }

        /// <summary>
        /// Builds the XML into a new document and saves it only if Write succeeded; a save failure
        /// is recorded, and the result is true only when both steps succeed.
        /// </summary>
        public bool SaveXml(string filename)
        {
            bool success = false;

            XmlDocument docDefinition = new XmlDocument();
            if (Write(docDefinition))
            {
                try
                {
                    docDefinition.Save(filename);
                    success = true;
                }
                catch (Exception ex)
                {
                    Errors.Add(new Error("Error saving database definition: " + ex.Message));
                }
            }

            return success;
        }

        /// <summary>
        /// Expects an empty document, because it appends a declaration and a root element; on a
        /// document that already has a root, the exception is caught, an error is recorded and
        /// false is returned.
        /// </summary>
        public bool Write(XmlDocument docDefinition)
        {
            bool bRet = true;

            try
            {
                // The DatabaseSchema root is appended last, after its attributes and tables have
                // been built.
                docDefinition.AppendChild(docDefinition.CreateXmlDeclaration("1.0", "utf-8", string.Empty));

                XmlNode nodDatabaseSchema = docDefinition.CreateElement("DatabaseSchema");

                XmlAttribute attrIdentifier = docDefinition.CreateAttribute("identifier");
                attrIdentifier.Value = identifier;
                nodDatabaseSchema.Attributes.Append(attrIdentifier);

                XmlAttribute attrOleDBType = docDefinition.CreateAttribute("oleDBType");
                attrOleDBType.Value = oleDBType;
                nodDatabaseSchema.Attributes.Append(attrOleDBType);

                XmlAttribute attrDatabaseName = docDefinition.CreateAttribute("databaseName");
                attrDatabaseName.Value = databaseName;
                nodDatabaseSchema.Attributes.Append(attrDatabaseName);

                XmlElement nodTables = docDefinition.CreateElement("Tables");
                nodDatabaseSchema.AppendChild(nodTables);

                // Each table serializes itself, and a null result leaves that table out of the
                // output.
                foreach(TableDefinition table in tables)
                {
                    XmlNode nodTable = table.Write(docDefinition);
                    if (nodTable != null)
                    {
                        nodTables.AppendChild(nodTable);
                    }
                }

                docDefinition.AppendChild(nodDatabaseSchema);
            }
            catch (Exception e)
            {
                errors.Add(new Error("Error creating database definition: " + e.Message));
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Exports, in order, tables, triggers, views, procedures and scalar functions. The first
        /// code passed selects rows from sysobjects by xtype. The second code is the key that the
        /// script writer switches on, and triggers and functions use different codes there.
        /// </summary>
        public void ExportCreateScripts(string scriptDirectory)
        {
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                ExportCreateScripts(scriptDirectory, GetObjectNames("U"), "U", "table");
                ExportCreateScripts(scriptDirectory, GetObjectNames("TR"), "T", "trigger");
                ExportCreateScripts(scriptDirectory, GetObjectNames("V"), "V", "view");
                ExportCreateScripts(scriptDirectory, GetObjectNames("P"), "P", "procedure");
                ExportCreateScripts(scriptDirectory, GetObjectNames("FN"), "F", "function");
            }
        }

        #endregion

        #region Properties

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public string OleDBType
        {
            get { return oleDBType; }
            set { oleDBType = value; }
        }

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public int EngineEdition
        {
            get { return engineEdition; }
        }

        /// <summary>
        /// For SQL Server, edition codes 1 to 5 map to names, so 3 gives "Enterprise" and 0 (not
        /// yet loaded) gives "Unknown"; every other provider type gives "Unknown".
        /// </summary>
        public string EngineEditionName
        {
            get { return oleDBType == OLEDBTYPES.MSSQLSERVER ? 
                    (engineEdition == 1 ? "Personal" : 
                    (engineEdition == 2 ? "Standard" : 
                    (engineEdition == 3 ? "Enterprise" :
                    (engineEdition == 4 ? "Express" :
                    (engineEdition == 5 ? "Azure" : "Unknown"))))) :
                    "Unknown";
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect what Write serializes.
        /// </summary>
        public List<TableDefinition> TableList
        {
            get { return tables; }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Selects the server's EngineEdition as a single int column; returns null for any provider
        /// other than SQL Server.
        /// </summary>
        private SilverQueryBuilder BuildDatabaseQuery(string oleDBType, string databaseName)
        {
            SilverQueryBuilder builder = null;

            // SQL Server specific query
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                builder = new SilverQueryBuilder(oleDBType);

                // Table select columns
                builder.AppendSelect(string.Format("CONVERT(int, SERVERPROPERTY({0}))", SQLLiteral.LiteralString("EngineEdition")), "EngineEdition");
            }

            return builder;
        }

        /// <summary>
        /// Lists base tables from INFORMATION_SCHEMA.TABLES, excluding views, and filters by
        /// catalog when a database name is given; returns null for providers other than SQL Server.
        /// </summary>
        private SilverQueryBuilder BuildTablesQuery(string oleDBType, string databaseName)
        {
            SilverQueryBuilder builder = null;

            // SQL Server specific query
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                builder = new SilverQueryBuilder(oleDBType);

                // Table select columns
                builder.AppendSelect("TABLE_NAME", "TableName");
                builder.AppendSelect("TABLE_SCHEMA", "SchemaName");
                builder.AppendSelect("TABLE_TYPE", "Type");

                builder.AppendFrom("INFORMATION_SCHEMA.TABLES");

                // Filter table type if required
                builder.AppendWhere("TABLE_TYPE", "string", "BASE TABLE", "EQ");

                // If database name filter specified
                if (databaseName.Length > 0)
                {
                    builder.AppendWhere("TABLE_CATALOG", "string", databaseName, "EQ");
                }
            }

            return builder;
        }

        /// <summary>
        /// Builds the per-column query for one table. Each non-empty schema or table argument
        /// becomes a parameter predicate, and an empty one becomes an ORDER BY, so the same builder
        /// can also list columns across all tables. Returns null for providers other than SQL
        /// Server.
        /// </summary>
        private SilverQueryBuilder BuildColumnsQuery(string oleDBType, string databaseName, string parameterSchemaName, string parameterTableName)
        {
            // SQL Server specific query
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                SilverQueryBuilder builder = new SilverQueryBuilder(oleDBType);

                // INFORMATION_SCHEMA.COLUMNS is joined to sys.columns by table object id and
                // column name to read the identity and rowguid properties that the standard view
                // lacks.
                AndBuilder abJoins = new AndBuilder();
                abJoins.AppendWhere(new JoinPredicate("sc.object_id", "object_id(c.TABLE_NAME)"));
                abJoins.AppendWhere(new JoinPredicate("sc.name", "c.COLUMN_NAME"));

                // Field select columns
                builder.AppendSelect("c.COLUMN_NAME", "ColumnName");
                builder.AppendSelect("c.DATA_TYPE", "DataType");
                builder.AppendSelect("c.ORDINAL_POSITION", "OrdinalPosition");
                builder.AppendSelect("c.COLUMN_DEFAULT", "DefaultValue");
                // The seed and increment are NULL for non-identity columns, which the reader
                // wrapper turns into 0.
                builder.AppendSelect("(CASE WHEN columnproperty(sc.object_id,sc.name,'IsIdentity') = 1 THEN ident_seed(c.TABLE_NAME) else null end)", "IdentitySeed");
                builder.AppendSelect("(CASE WHEN columnproperty(sc.object_id,sc.name,'IsIdentity') = 1 THEN ident_incr(c.TABLE_NAME) else null end)", "IdentityStep");
                builder.AppendSelect("sc.is_rowguidcol", "IsRowguidcol");
                // Converts the YES/NO text to 1 or 0, and any other value counts as nullable.
                builder.AppendSelect("(CASE c.IS_NULLABLE WHEN 'NO' THEN 0 WHEN 'YES' THEN 1 ELSE 1 END)", "IsNullable");
                builder.AppendSelect("c.CHARACTER_MAXIMUM_LENGTH", "MaxLength");
                builder.AppendSelect("CAST(c.NUMERIC_PRECISION AS int)", "Precision");
                builder.AppendSelect("c.NUMERIC_SCALE", "Scale");
                builder.AppendSelect("c.COLLATION_NAME", "CollationName");

                builder.AppendFrom("INFORMATION_SCHEMA.COLUMNS", "c");
                builder.AppendJoin(JoinType.Inner, "sys.columns", "sc", abJoins);

                // With no catalog filter, rows are ordered by catalog so that each database's
                // columns stay together.
                if (databaseName.Length > 0)
                {
                    builder.AppendWhere("c.TABLE_CATALOG", "string", databaseName, "EQ");
                }
                else
                {
                    builder.AppendOrderBy("c.TABLE_CATALOG", "ASC");
                }

                if (parameterSchemaName.Length > 0)
                {
                    builder.AppendWhere(new ParameterPredicate("c.TABLE_SCHEMA", parameterSchemaName));
                }
                else
                {
                    builder.AppendOrderBy("c.TABLE_SCHEMA", "ASC");
                }

                if (parameterTableName.Length > 0)
                {
                    builder.AppendWhere(new ParameterPredicate("c.TABLE_NAME", parameterTableName));
                }
                else
                {
                    builder.AppendOrderBy("c.TABLE_NAME", "ASC");
                }

                // Ordinal position is always the last sort key, so the columns of one table keep
                // their declared order.
                builder.AppendOrderBy("c.ORDINAL_POSITION", "ASC");

                return builder;
            }

            return null;
        }

        /// <summary>
        /// Builds the per-column index query by chaining sys.objects to schemas, indexes,
        /// index_columns and columns. Parameter arguments work the same way as in
        /// BuildColumnsQuery. Returns null for providers other than SQL Server.
        /// </summary>
        private SilverQueryBuilder BuildIndexesQuery(string oleDBType, string databaseName, string parameterSchemaName, string parameterTableName)
        {
            // SQL Server specific query
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
            {
                SilverQueryBuilder builder = new SilverQueryBuilder(oleDBType);

                AndBuilder abJoinSchemasAndObjects = new AndBuilder();
                abJoinSchemasAndObjects.AppendWhere(new JoinPredicate("s.schema_id", "o.schema_id"));

                AndBuilder abJoinObjectsAndIndexes = new AndBuilder();
                abJoinObjectsAndIndexes.AppendWhere(new JoinPredicate("i.object_id", "o.object_id"));

                AndBuilder abJoinIndexesAndIndexColumns = new AndBuilder();
                abJoinIndexesAndIndexColumns.AppendWhere(new JoinPredicate("ic.object_id", "i.object_id"));
                abJoinIndexesAndIndexColumns.AppendWhere(new JoinPredicate("ic.index_id", "i.index_id"));

                AndBuilder abJoinColumnsAndIndexColumns = new AndBuilder();
                abJoinColumnsAndIndexColumns.AppendWhere(new JoinPredicate("c.column_id", "ic.column_id"));
                abJoinColumnsAndIndexColumns.AppendWhere(new JoinPredicate("c.[object_id]", "ic.[object_id]"));

                // Table select columns
                builder.AppendSelect("i.name", "IndexName");
                builder.AppendSelect("c.name", "ColumnName");
                builder.AppendSelect("i.type", "Type");
                // In sys.indexes, type 1 is a clustered index, so this yields 1 for clustered
                // indexes and 0 for all others.
                builder.AppendSelect("(CASE WHEN i.type = 1 THEN 1 ELSE 0 END)", "IsClustered");
                builder.AppendSelect("i.is_primary_key", "IsPrimaryKey");
                builder.AppendSelect("i.is_unique", "IsUnique");
                builder.AppendSelect("ic.is_descending_key", "IsDescending");

                builder.AppendFrom("sys.objects", "o");
                builder.AppendJoin("sys.schemas", "s", abJoinSchemasAndObjects);
                builder.AppendJoin("sys.indexes", "i", abJoinObjectsAndIndexes);
                builder.AppendJoin("sys.index_columns", "ic", abJoinIndexesAndIndexColumns);
                builder.AppendJoin("sys.columns", "c", abJoinColumnsAndIndexColumns);

                if (parameterSchemaName.Length > 0)
                {
                    builder.AppendWhere(new ParameterPredicate("s.Name", parameterSchemaName));
                }
                else
                {
                    builder.AppendOrderBy("s.Name", "ASC");
                }

                if (parameterTableName.Length > 0)
                {
                    builder.AppendWhere(new ParameterPredicate("o.Name", parameterTableName));
                }
                else
                {
                    builder.AppendOrderBy("o.Name", "ASC");
                }

                // Sorting by index name and then by key position keeps each index's rows together
                // and in key order.
                builder.AppendOrderBy("i.name", "ASC");
                builder.AppendOrderBy("ic.index_column_id", "ASC");

                return builder;
            }

            return null;
        }

        /// <summary>
        /// Handles one object type: it first removes stale script files when OnDeletedScript has a
        /// handler, then writes one script per name, each over a new connection, into a file named
        /// identifier_object_description.sql.
        /// </summary>
        private void ExportCreateScripts(string scriptDirectory, List<string> objectNames, string objectType, string objectTypeDescription)
        {
            // The names could not be read: keep the existing scripts
            if (objectNames == null) return;

            // Clear out obselete scripts from the export directory
            if (OnDeletedScript != null)
            {
                // Only files matching the identifier_*_description.sql pattern are considered, so
                // scripts for other identifiers or object types are left alone.
                string scriptPrefix = identifier + "_";
                string scriptSuffix = "_" + objectTypeDescription + ".sql";
                foreach (string filename in Directory.EnumerateFiles(scriptDirectory, String.Format("{0}*{1}", scriptPrefix, scriptSuffix)))
                {
                    string scriptFileName = Path.GetFileName(filename);
                    // The object name is the text between the prefix and suffix: for identifier
                    // "Main" and description "view", "Main_Orders_view.sql" has length 20, prefix
                    // length 5 and suffix length 9, so Substring(5, 6) gives "Orders".
                    string scriptObjectName = scriptFileName.Substring(scriptPrefix.Length, scriptFileName.Length - (scriptPrefix.Length + scriptSuffix.Length));

                    // An exact, case-sensitive match against the current names decides whether a
                    // file is stale.
                    if (!objectNames.Contains(scriptObjectName))
                    {
                        if (OnDeletedScript != null)
                        {
                            DatabaseDefinitionEventArgs eventArgs = new DatabaseDefinitionEventArgs(identifier, scriptObjectName, objectType, objectTypeDescription, scriptFileName);
                            OnDeletedScript.Invoke(this, eventArgs);
                        }

                        // Delete failures are ignored, and the file stays in place.
                        try
                        {
                            File.Delete(filename);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Create scripts
            foreach (string objectName in objectNames)
            {
                // This default name is used unless an OnSelectedScript handler replaces it.
                string scriptFileName = identifier + "_" + objectName + "_" + objectTypeDescription + ".sql";
                string scriptPath = "";

                DatabaseDefinitionEventArgs savedEventArgs = null;
                // The event args are only built when a selected or created handler exists;
                // OnCreatedScript later receives this same instance.
                if (OnSelectedScript != null || OnCreatedScript != null)
                {
                    savedEventArgs = new DatabaseDefinitionEventArgs(identifier, objectName, objectType, objectTypeDescription, scriptFileName);

                    if (OnSelectedScript != null)
                    {
                        OnSelectedScript.Invoke(this, savedEventArgs);
                        // Reading the name back lets the handler rename the file, or skip the
                        // object by returning an empty name.
                        scriptFileName = savedEventArgs.ObjectFileName;
                    }
                }
                
                if (scriptFileName.Length > 0)
                {
                    scriptPath = Path.Combine(scriptDirectory, scriptFileName);
                    if (File.Exists(scriptPath))
                    {
                        try
                        {
                            // Any existing file is deleted first; if the delete fails, the error
                            // is recorded and the empty path skips this object.
                            File.Delete(scriptPath);
                        }
                        catch(Exception e)
                        {
                            errors.Add(new Error(string.Format("Can not delete script '{0}': {1}", scriptFileName, e.Message)));
                            scriptPath = "";
                        }
                    }
                }

                if (scriptPath.Length > 0)
                {
                    // Tables get a generated CREATE TABLE statement, while the other object types
                    // get their stored definition text from sp_helptext.
                    if (objectType == "U")
                    {
                        // FOR XML PATH('') concatenates the column fragments and key names into
                        // single strings. Each column becomes its name, type, size (MAX for -1,
                        // precision and scale for decimal), IDENTITY(seed,incr), NULL or NOT NULL,
                        // and DEFAULT, so "Name" as nvarchar(50) NOT NULL yields "  [Name]
                        // nvarchar(50)  NOT NULL , ". If the table has a primary key, an ALTER
                        // TABLE ADD CONSTRAINT statement is appended, with the trailing ", "
                        // trimmed from the key list.
                        OleDbCommand scriptCommand = new OleDbCommand(@"select  'create table [' + so.name + '] (' + o.list + ')' + CASE WHEN tc.Constraint_Name IS NULL THEN '' ELSE 'ALTER TABLE ' + so.Name + ' ADD CONSTRAINT PK_' + so.name  + '_' + replace(replace(LEFT(j.List, Len(j.List)-1),'[',''),']','') + ' PRIMARY KEY ' + ' (' + LEFT(j.List, Len(j.List)-1) + ')' END as [Text]
                                                        from    sysobjects so
                                                        cross apply
                                                            (SELECT 
                                                                '  ['+column_name+'] ' + 
                                                                data_type + case data_type
                                                                    when 'sql_variant' then ''
                                                                    when 'text' then ''
                                                                    when 'ntext' then ''
                                                                    when 'xml' then ''
                                                                    when 'decimal' then '(' + cast(numeric_precision as varchar) + ', ' + cast(numeric_scale as varchar) + ')'
                                                                    else coalesce('('+case when character_maximum_length = -1 then 'MAX' else cast(character_maximum_length as varchar) end +')','') end + ' ' +
                                                                case when exists ( 
                                                                select id from syscolumns
                                                                where object_name(id)=so.name
                                                                and name=column_name
                                                                and columnproperty(id,name,'IsIdentity') = 1 
                                                                ) then
                                                                'IDENTITY(' + 
                                                                cast(ident_seed(so.name) as varchar) + ',' + 
                                                                cast(ident_incr(so.name) as varchar) + ')'
                                                                else ''
                                                                end + ' ' +
                                                                 (case when IS_NULLABLE = 'No' then 'NOT ' else '' end ) + 'NULL ' + 
                                                                  case when information_schema.columns.COLUMN_DEFAULT IS NOT NULL THEN 'DEFAULT '+ information_schema.columns.COLUMN_DEFAULT ELSE '' END + ', ' 
                                                             from information_schema.columns where table_name = so.name
                                                             order by ordinal_position
                                                            FOR XML PATH('')) o (list)
                                                        left join
                                                            information_schema.table_constraints tc
                                                        on  tc.Table_name       = so.Name
                                                        AND tc.Constraint_Type  = 'PRIMARY KEY'
                                                        cross apply
                                                            (select '[' + Column_Name + '], '
                                                             FROM   information_schema.key_column_usage kcu
                                                             WHERE  kcu.Constraint_Name = tc.Constraint_Name
                                                             ORDER BY
                                                                ORDINAL_POSITION
                                                             FOR XML PATH('')) j (list)
                                                        where   xtype = 'U'
                                                        AND name    NOT IN ('dtproperties')
                                                        AND name = ?");
                        // The single positional ? in the query receives the object name.
                        scriptCommand.Parameters.Add(new OleDbParameter("@ObjectName", System.Data.OleDb.OleDbType.VarWChar) { Value = objectName });


                        using OleDbConnection scriptConnection = new OleDbConnection(connectionString);
                        scriptCommand.Connection = scriptConnection;
                        scriptCommand.Connection.Open();
                        using OleDbDataReader scriptReader = scriptCommand.ExecuteReader();
                        // The file is overwritten, and the CREATE statement is wrapped in IF NOT
                        // EXISTS ... BEGIN/END so that rerunning the script leaves an existing
                        // table unchanged.
                        using (StreamWriter scriptWriter = new StreamWriter(scriptPath, false))
                        {
                            scriptWriter.WriteLine("IF NOT EXISTS(SELECT 1 FROM sysobjects WHERE id=OBJECT_ID('" + objectName + "') AND xType = 'U')");
                            scriptWriter.WriteLine("BEGIN");
                            while (scriptReader.Read())
                            {
                                scriptWriter.WriteLine(scriptReader["Text"]);
                            }
                            scriptWriter.WriteLine("END");
                        }
                        scriptReader.Close();
                        scriptCommand.Connection.Close();
                    }
                    else
                    {
                        // A closing bracket in the object name is doubled so that the name stays
                        // inside the bracketed identifier.
                        OleDbCommand scriptCommand = new OleDbCommand("sp_helptext [" + objectName.Replace("]", "]]") + "]");

                        using OleDbConnection scriptConnection = new OleDbConnection(connectionString);
                        scriptCommand.Connection = scriptConnection;
                        scriptCommand.Connection.Open();
                        using OleDbDataReader scriptReader = scriptCommand.ExecuteReader();
                        using (StreamWriter scriptWriter = new StreamWriter(scriptPath, false))
                        {
                            // Views, triggers, procedures and functions get a drop-if-exists
                            // header and GO before their definition, so the script recreates the
                            // object; the cases are keyed by the short codes passed from the
                            // public ExportCreateScripts.
                            switch (objectType)
                            {
                                case "V":
                                    scriptWriter.WriteLine("IF EXISTS(SELECT 1 FROM sysobjects WHERE id=OBJECT_ID('" + objectName + "') AND xType = 'V')");
                                    scriptWriter.WriteLine("   DROP VIEW " + objectName);
                                    scriptWriter.WriteLine("GO");
                                    break;

                                case "T":
                                    scriptWriter.WriteLine("IF EXISTS(SELECT 1 FROM sysobjects WHERE id=OBJECT_ID('" + objectName + "') AND xType = 'TR')");
                                    scriptWriter.WriteLine("   DROP TRIGGER " + objectName);
                                    scriptWriter.WriteLine("GO");
                                    break;

                                case "P":
                                    scriptWriter.WriteLine("IF EXISTS(SELECT 1 FROM sysobjects WHERE id=OBJECT_ID('" + objectName + "') AND xType = 'P')");
                                    scriptWriter.WriteLine("   DROP PROCEDURE " + objectName);
                                    scriptWriter.WriteLine("GO");
                                    break;

                                case "F":
                                    scriptWriter.WriteLine("IF EXISTS(SELECT 1 FROM sysobjects WHERE id=OBJECT_ID('" + objectName + "') AND xType = 'FN')");
                                    scriptWriter.WriteLine("   DROP FUNCTION " + objectName);
                                    scriptWriter.WriteLine("GO");
                                    break;
                            }

                            // Rows are written with Write rather than WriteLine, so the definition
                            // text is reassembled without adding extra line breaks between rows.
                            while (scriptReader.Read())
                            {
                                scriptWriter.Write(scriptReader["Text"]);
                            }
                        }
                        scriptReader.Close();
                        scriptCommand.Connection.Close();
                    }

                    // Raised only after the file has been written and closed.
                    if (OnCreatedScript != null)
                    {
                        OnCreatedScript.Invoke(this, savedEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names of objects with the given sysobjects xtype, sorted by name. On any
        /// failure it records an error and returns null rather than an empty list, so the caller
        /// can tell that the query failed from the case where no objects exist.
        /// </summary>
        private List<string> GetObjectNames(string objectType)
        {
            List<string> objectNames = new List<string>();

            try
            {
                OleDbCommand query = new OleDbCommand();
                using OleDbConnection connection = new OleDbConnection(connectionString);
                query.Connection = connection;

                string sqlText = "select name from sysobjects where xType = ? order by name";

                query.CommandText = sqlText;
                query.Parameters.Add(new OleDbParameter("@ObjectType", System.Data.OleDb.OleDbType.VarWChar) { Value = objectType });

                query.Connection.Open();
                using OleDbDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    objectNames.Add(reader["name"].ToString());
                }
                query.Connection.Close();
            }
            catch (Exception e)
            {
                errors.Add(new Error("DatabaseDefinition.GetObjectNames(" + objectType + "): " + e.Message));
                // A null result makes the private ExportCreateScripts return early, so existing
                // script files are neither deleted nor rewritten.
                objectNames = null;
            }

            return objectNames;
        }

        #endregion
    }

    /// <summary>
    /// Wraps a data reader so that typed reads by column name return default values instead of
    /// throwing when a column is missing or NULL.
    /// </summary>
    public class SilverOleDbDataReader
    {
        private OleDbDataReader dataReader = null;
        
        public SilverOleDbDataReader(OleDbDataReader dataReader)
        {
            this.dataReader = dataReader;
        }

        /// <summary>
        /// Returns -1 when the column name is unknown or its value cannot be read, and the typed
        /// getters below treat -1 the same as NULL.
        /// </summary>
        private int GetOrdinal(string columnName)
        {
            try
            {
                int ordinal = dataReader.GetOrdinal(columnName);
                // Reading the value here makes a column whose value fails to read count as
                // missing.
                object o = dataReader[ordinal];

                return ordinal;
            }
            catch(Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns "" for a missing or NULL column; otherwise the underlying GetString requires the
        /// column to hold character data.
        /// </summary>
        public string GetString(string columnName)
        {
            int ordinal = GetOrdinal(columnName);
            if (ordinal < 0 || dataReader.IsDBNull(ordinal))
                return string.Empty;
            else
                return dataReader.GetString(ordinal);
        }

        /// <summary>
        /// Returns 0 for a missing or NULL column; Convert.ToInt32 accepts any numeric type, such
        /// as the tinyint scale or the numeric identity seed.
        /// </summary>
        public int GetInt(string columnName)
        {
            int ordinal = GetOrdinal(columnName);
            if (ordinal < 0 || dataReader.IsDBNull(ordinal))
                return 0;
            else
                return Convert.ToInt32(dataReader.GetValue(ordinal));
        }

        /// <summary>
        /// Returns 0 for a missing or NULL column, and otherwise converts any numeric value to
        /// double.
        /// </summary>
        public double GetFloat(string columnName)
        {
            int ordinal = GetOrdinal(columnName);
            if (ordinal < 0 || dataReader.IsDBNull(ordinal))
                return 0;
            else
                return Convert.ToDouble(dataReader.GetValue(ordinal));
        }

        /// <summary>
        /// Returns false for a missing or NULL column; otherwise the underlying GetBoolean expects
        /// a bit column.
        /// </summary>
        public bool GetBoolean(string columnName)
        {
            int ordinal = GetOrdinal(columnName);
            if (ordinal < 0 || dataReader.IsDBNull(ordinal))
                return false;
            else
                return dataReader.GetBoolean(ordinal);
        }
    }
}
