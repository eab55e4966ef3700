/*
 * Copies one entity set from an OData web service into a SQL Server table over OLE DB. A caller
 * builds a DataReplicator with the solution configuration and a root directory, which loads the
 * XML entity definitions. It then calls SetupDataAccess to pick the source and target domains, and
 * calls Replicate only after that returns true, because Replicate dereferences both domains.
 * Replicate reads the entity definition and fetches the rows as a DataSet. It creates the target
 * table, or empties and widens an existing one, then inserts every row with a sync timestamp and
 * writes a log. Errors collect in one shared list that each Replicate call clears.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Data.OleDb;
using System.Data;
using Newtonsoft.Json;

using Silver.Core;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.BusinessEntities;
using Silver.BusinessControllers;
using Silver.WebServices;
using Silver.Rules;

namespace Silver.Application
{
    public class DataReplicator
    {
        private string rootDirectory;
        private SilverSolutionConfiguration solutionConfiguration = null;
        /// <summary>
        /// Loaded with readAll false, so entity definitions are parsed from the XML document only
        /// when GetEntityType first asks for them.
        /// </summary>
        private ExactOnlineEntityTypes exactOnlineEntityTypes = null;
        private IUserAccessTokenProvider userAccessTokenProvider = null;
        private IWebClientExceptionHandler webClientExceptionHandler = null;
        /// <summary>
        /// This field and oleDBDomain stay null until SetupDataAccess finds matching domains, and
        /// Replicate uses both without checking.
        /// </summary>
        private SilverSolutionDomainOData odataDomain = null;
        private SilverSolutionDomainOleDB oleDBDomain = null;
        /// <summary>
        /// Shared by Replicate and GetDataFromODataService, so a fetch failure recorded by the
        /// helper stops Replicate before any table work.
        /// </summary>
        private Errors errors = new Errors();

        /// <summary>
        /// Leaves every dependency null; only the four-argument constructor prepares the instance
        /// for SetupDataAccess and Replicate.
        /// </summary>
        public DataReplicator()
        {
        }

        public DataReplicator(SilverSolutionConfiguration solutionConfiguration, string rootDirectory, IUserAccessTokenProvider userAccessTokenProvider, IWebClientExceptionHandler webClientExceptionHandler)
        {
            this.solutionConfiguration = solutionConfiguration;
            // Prefers Xml/ExactOnline.xml under the root directory and falls back to
            // Xml/EOLRest.xml without checking that the fallback exists. A load failure is caught
            // by ExactOnlineEntityTypes and kept in its Errors, which reach Replicate's log only
            // when the requested entity is not found.
            string fileName = Path.Combine(rootDirectory, "Xml", "ExactOnline.xml");
            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(rootDirectory, "Xml", "EOLRest.xml");
            }
            exactOnlineEntityTypes = new ExactOnlineEntityTypes(fileName, false);
            this.userAccessTokenProvider = userAccessTokenProvider;
            this.webClientExceptionHandler = webClientExceptionHandler;
            this.rootDirectory = rootDirectory;
        }

        public bool SetupDataAccess(string sourceIdentifier, string targetIdentifier)
        {
            // List.Find returns the first domain whose identifier and type string both match
            // exactly (a case-sensitive comparison), or null if none does.
            odataDomain = solutionConfiguration.Domains.OData.Find(p => p.Identifier == sourceIdentifier && p.ODataType == "ExactOnline");
            oleDBDomain = solutionConfiguration.Domains.OleDB.Find(p => p.Identifier == targetIdentifier && p.OleDBType == "MSSQLSERVER");
            // True only when both domains were found. A false result leaves at least one of them
            // null, so Replicate must not be called.
            if (odataDomain != null && oleDBDomain != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Replicate(string sourceEntity, string targetEntity)
        {
            bool lRetval = false;

            // Cleared first so the log and the return value reflect only this call, not earlier
            // replications on the same instance.
            errors.Clear();

            // 07-08-2015 To avoid duplicate names in the database, starting all target tables with 'EOL_'
            if (!targetEntity.ToUpper().StartsWith("EOL_"))
            {
                // For example "Accounts" becomes "EOL_Accounts". The check ignores case, so
                // "eol_Accounts" is kept as given rather than prefixed again.
                targetEntity = "EOL_" + targetEntity;
            };

            // Automatically open log file ...
            SilverTrace log = new SilverTrace(System.IO.Path.Combine(rootDirectory, "Xml", "ReplicateLog"), "ReplicateLog_" + solutionConfiguration.Name + ".txt");
            // The log goes to Xml/ReplicateLog under the root directory, in one file per solution
            // configuration name. Each call appends start and end times, the errors or the row
            // count, and a blank separator line.
            log.AppendTextLine(string.Format("Source topic: {0} ({1})", sourceEntity, odataDomain.Identifier));
            log.AppendTextLine(string.Format("Target topic: {0} ({1})", targetEntity, oleDBDomain.Identifier));
            log.AppendTextLine("Start: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            DataSet ds = null;

            // (2) EXACT definitie ophalen
            var entityType = exactOnlineEntityTypes.GetEntityType(sourceEntity);
            if (entityType != null)
            {
                // filterList stays empty, so GetDataFromODataService sends no $filter and the
                // whole entity set is requested.
                string selectList = "";
                string filterList = "";
                foreach (ExactOnlineProperty property in entityType.Properties)
                {
                    // Each pass prefixes ", ": for properties ID and Name the text grows from ",
                    // ID" to ", ID, Name", and the next step drops the leading two characters to
                    // give "ID, Name". An entity with no properties leaves the text empty, and
                    // Substring(2) then throws.
                    selectList = string.Format("{0}, {1}", selectList, property.Name);
                }
                selectList = selectList.Substring(2);

                // (3) Per root table: Alle velden met specifieke filter uit source systeem
                ds = GetDataFromODataService(entityType.ServiceName, selectList, filterList, null);
            }
            else
            {
                // Loader errors, such as a failed XML load, are copied before the not-found
                // message, so the log shows why the lookup failed.
                errors.AddRange(exactOnlineEntityTypes.Errors);
                errors.Add(new Error(string.Format("ExactOnline topic {0} does not exist", sourceEntity)));
            }

            // (4) Controleren dat de structuur van de target-table overeen stemt met de soure-table. Indien niet, manipuleren.
            if (errors.Count == 0 && ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // Reached only with no errors and at least one fetched row. An empty result skips
                // all table work and inserts, yet Replicate still returns true because ds is not
                // null.
                OleDbConnection conn = new OleDbConnection(oleDBDomain.ConnectionString);

                try
                {
                    // Builds a count over sysobjects for the target name with type 'U', which is
                    // SQL Server's marker for user tables, so the result is "0" when the table
                    // does not exist yet.
                    SilverQueryBuilder sb = new SilverQueryBuilder(oleDBDomain.OleDBType);
                    SQLNameQualifierEx sq = sb.SQLNameQualifier;
                    sb.AppendFrom("sysobjects");
                    sb.AppendSelect("count(*)");
                    sb.AppendWhere("name", "string", targetEntity, "eq");
                    sb.AppendWhere("type", "string", "U", "eq");
                    string sql = sb.SQL;
                    OleDbCommand cm = new OleDbCommand(sql, conn);
                    cm.Connection.Open();
                    // ExecuteScalar's result is compared as text, so any nonzero count takes the
                    // existing-table branch.
                    string tableCount = cm.ExecuteScalar().ToString();
                    if (tableCount == "0")
                    {
                        // Collects one "column type NULL/NOT NULL, " definition for each mappable
                        // property. The loop's type mapping matches GetSQLDataType for the nine
                        // Edm types it lists.
                        string command = "";
                        string key = "";
                        foreach (ExactOnlineProperty property in entityType.Properties)
                        {
                            string def = sq.QualifyColumnName(property.Name) + " ";
                            switch (property.Type)
                            {
                                case "Edm.Guid":
                                    def += "uniqueidentifier";
                                    break;

                                case "Edm.String":
                                    def += "nvarchar(150)";
                                    break;

                                case "Edm.Int64":
                                    def += "bigint";
                                    break;

                                case "Edm.Int32":
                                    def += "int";
                                    break;

                                case "Edm.Int16":
                                    def += "smallint";
                                    break;

                                case "Edm.Byte":
                                    def += "tinyint";
                                    break;

                                // Booleans get a tinyint column because the insert step converts
                                // them to 1 or 0.
                                case "Edm.Boolean":
                                    def += "tinyint";
                                    break;

                                case "Edm.Double":
                                    def += "float";
                                    break;

                                case "Edm.DateTime":
                                    def += "datetime";
                                    break;

                                // Properties of any other Edm type get no column at all. The
                                // insert step skips them too, because GetSilverDataType returns
                                // null for these types.
                                default:
                                    continue;
                            }

                            // A key property reaches here as NOT NULL, because
                            // ExactOnlineEntityType forces its nullability off when the definition
                            // is parsed, and the primary key constraint below needs that.
                            if (property.IsNullable)
                                def += " NULL ";
                            else
                                def += " NOT NULL ";
                            command = command + def + ", ";
                        }

                        // Every replicated table gets this extra column, which each insert fills
                        // with the local time of that row.
                        command = command + sq.QualifyColumnName("SilverSyncDate") + " datetime NOT NULL, ";

                        string tableName = sq.QualifyTableName(targetEntity);
                        // The column list is wrapped as "create table <qualified name>
                        // (<definitions>)", keeping the trailing ", " that the loop left after the
                        // last definition.
                        command = "create table " + tableName + " (" + command + ")";

                        if (entityType.Key.Length > 0)
                        {
                            // For target EOL_Accounts with key ID the constraint is named
                            // PK_EOL_Accounts_ID, passed through the name qualifier.
                            string primaryKey = sq.QualifyConstraintName("PK_" + targetEntity + "_" + entityType.Key);
                            string primaryKeyField = sq.QualifyColumnName(entityType.Key);
                            // The ALTER TABLE is appended to the same command text, so the create
                            // statement and the constraint run as one batch in the single
                            // ExecuteNonQuery below.
                            command = command + " alter table " + tableName + " add constraint " + primaryKey + " primary key (" + primaryKeyField + ")";
                        }

                        cm.CommandText = command;
                        cm.ExecuteNonQuery();
                    }
                    else
                    {
                        // An existing table is emptied before reloading, so each replication is a
                        // full refresh and no earlier rows survive.
                        cm.CommandText = "truncate table " + sq.QualifyTableName(targetEntity);
                        cm.ExecuteNonQuery();
                        // Reads the current columns through a schema-only query. Only their names
                        // are used below.
                        List<ExactOnlineProperty> targetProperties = GetPropertyInfo(sq.QualifyTableName(targetEntity), oleDBDomain);
                        List<string> columnDefinitions = new List<string>();
                        foreach (ExactOnlineProperty sourceProperty in entityType.Properties)
                        {
                            // The name comparison is exact and case-sensitive. An existing column
                            // keeps its type even when the source type differs; only missing
                            // columns are added.
                            ExactOnlineProperty targetProperty = targetProperties.Find(p => p.Name == sourceProperty.Name);
                            // GetSQLDataType returns an empty string for unmapped Edm types, so
                            // such properties never produce a column here.
                            if (targetProperty == null && GetSQLDataType(sourceProperty.Type).Length > 0)
                            {
                                string def = sq.QualifyColumnName(sourceProperty.Name) + " ";
                                def += GetSQLDataType(sourceProperty.Type);
                                if (sourceProperty.IsNullable)
                                    def += " NULL ";
                                else
                                    def += " NOT NULL ";
                                columnDefinitions.Add(def);
                            }
                        }
                        if (!(targetProperties.Exists(p => p.Name == "SilverSyncDate")))
                        {
                            // Added unqualified, unlike the columns built through the name
                            // qualifier above.
                            columnDefinitions.Add("SilverSyncDate datetime NOT NULL");
                        }
                        if (columnDefinitions.Count > 0)
                        {
                            // All missing columns are added in one statement, for example "ALTER
                            // TABLE t ADD a int NULL , b datetime NOT NULL".
                            cm.CommandText = "ALTER TABLE " + sq.QualifyTableName(targetEntity) + " ADD " + string.Join(", ", columnDefinitions);
                            cm.ExecuteNonQuery();
                        }
                    }
                    // The connection is closed on both the success and the catch path. A recorded
                    // error then skips the insert step.
                    cm.Connection.Close();
                }
                catch (Exception ex)
                {
                    conn.Close();
                    errors.Add(new Error("DataReplicator.Replicate(): " + ex.Message));
                }


                // (5) Alle records uit source systeem opslaan als records in target systeem
                if (errors.Count == 0)
                {
                    // A fresh connection object is used for the inserts. It is opened and closed
                    // once per row below.
                    conn = new OleDbConnection(oleDBDomain.ConnectionString);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // One insert builder per row, so columns never carry over between rows.
                        SQLInsertBuilder sb = new SQLInsertBuilder(oleDBDomain.OleDBType);
                        sb.TableName = targetEntity;
                        foreach (ExactOnlineProperty property in entityType.Properties)
                        {
                            object propertyValue = row[property.Name];
                            // A null type here means the property is neither converted nor
                            // inserted, which keeps inserts in line with the columns created
                            // above.
                            string silverDataType = GetSilverDataType(property.Type);
                            if (propertyValue != null && propertyValue != DBNull.Value && silverDataType != null)
                            {
                                switch (property.Type)
                                {
                                    case "Edm.String":
                                        string str = (string)propertyValue;
                                        // Cut to 150 characters to fit the nvarchar(150) column. A
                                        // 200-character value keeps only its first 150.
                                        if (str.Length > 150)
                                            propertyValue = str.Substring(0, 150);
                                        break;
                                    case "Edm.Boolean":
                                        // "True" or "true" becomes 1 and any other text becomes 0,
                                        // matching the tinyint column.
                                        propertyValue = (propertyValue.ToString().ToLower() == "true" ? 1 : 0);
                                        break;
                                    case "Edm.Guid":
                                        // Only string values are converted. An empty string
                                        // becomes null, and a value that is already a Guid passes
                                        // through unchanged.
                                        if (propertyValue.GetType().FullName == "System.String")
                                        {
                                            if (propertyValue.ToString().Length > 0)
                                            {
                                                propertyValue = new Guid(propertyValue.ToString());
                                            }
                                            else
                                            {
                                                propertyValue = null;
                                            }
                                        }
                                        break;
                                    case "Edm.DateTime":
                                        if (propertyValue.GetType().FullName == "System.String")
                                        {
                                            if (propertyValue.ToString().Length > 0)
                                            {
                                                DateTime dt;
                                                // TryParse uses the current culture. Text it cannot
                                                // read is stored as null instead of failing the row.
                                                if (DateTime.TryParse(propertyValue.ToString(), out dt))
                                                {
                                                    propertyValue = dt;
                                                }
                                                else
                                                {
                                                    propertyValue = null;
                                                }
                                            }
                                            else
                                            {
                                                propertyValue = null;
                                            }
                                        }
                                        break;
                                    case "Edm.Double":
                                        if (propertyValue.GetType().FullName == "System.String")
                                        {
                                            // A string value is parsed as a single-precision
                                            // float. Empty text or a failed parse leaves 0.
                                            float flt = 0;
                                            if (propertyValue.ToString().Length > 0)
                                            {
                                                float.TryParse(propertyValue.ToString(), out flt);
                                            }
                                            propertyValue = flt;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Columns with a mappable type are added even when their value is null
                            // or DBNull, so the insert always lists the same columns for this
                            // entity.
                            if (silverDataType != null)
                            {
                                sb.Columns.Add(new SQLColumn(property.Name, propertyValue, silverDataType));
                            }
                        }
                        // The timestamp is taken when each row is built, so rows of one run can
                        // differ by milliseconds.
                        sb.Columns.Add(new SQLColumn("SilverSyncDate", DateTime.Now));

                        try
                        {
                            // Each row runs its own open, insert and close. A failing row records
                            // an error and the loop continues, so the other rows are still
                            // inserted, but Replicate returns false.
                            OleDbCommand cm = new OleDbCommand(sb.Statement(), conn);
                            cm.Connection.Open();
                            cm.ExecuteNonQuery();
                            cm.Connection.Close();
                        }
                        catch (Exception ex)
                        {
                            conn.Close();
                            errors.Add(new Error("Can not insert data into target table: " + ex.Message));
                        }
                    }
                }
            }

            // (6) Output logbestand
            log.AppendTextLine("End: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            if (errors.Count > 0)
            {
                foreach (Error err in errors)
                {
                    log.AppendTextLine("Error: " + err.Message);
                }
            }
            else
            {
                // The logged count is the number of fetched rows, not the number of confirmed
                // inserts.
                log.AppendTextLine("Rows: " + (ds != null ? ds.Tables[0].Rows.Count : 0).ToString());
            }
            log.AppendTextLine("");
            // Success needs no recorded errors and a fetched DataSet. A fetch that returned no
            // list leaves ds null and gives false even when no error was logged.
            lRetval = (errors.Count == 0 && ds != null);
            return lRetval;
        }

        /// <summary>
        /// Builds the request URL and reads the JSON rows with the current user's access token,
        /// then converts them into a DataSet. It returns null and records an error when the select
        /// list is null, no token is available, or any step throws.
        /// </summary>
        private DataSet GetDataFromODataService(string serviceName, string selectList, string filterList, string orderByList)
        {
            DataSet ds = null;

            if (selectList != null)
            {
                SilverUserAccessToken ut = GetSilverUserAccessToken();
                if (ut != null)
                {
                    try
                    {
                        // Url bouwen
                        string rootUrl = odataDomain.ServiceRootURL;
                        // The service name is resolved relative to the domain's root URL with
                        // standard Uri rules. If the root has no trailing slash, its last path
                        // segment is replaced instead of extended.
                        SilverUriBuilder uriBuilder = new SilverUriBuilder(new Uri(new Uri(rootUrl), serviceName));
                        // Each OData query option is added only when its text is non-empty.
                        // Replicate sends only $select, since its filter is empty and its order is
                        // null.
                        if (selectList != null && selectList.Length > 0)
                            uriBuilder.Parameters.Add("$select", selectList);
                        if (filterList != null && filterList.Length > 0)
                            uriBuilder.Parameters.Add("$filter", filterList);
                        if (orderByList != null && orderByList.Length > 0)
                            uriBuilder.Parameters.Add("$orderby", orderByList);
                        Uri serviceUrl = uriBuilder.ToUri();

                        // Data uit service opvragen
                        List<Dictionary<string, object>> lst = null;
                        ODataWebClientService webService = new ODataWebClientService(ut, webClientExceptionHandler);
                        lst = webService.ReadJson(serviceUrl);

                        // A null list leaves ds null without an error, which Replicate then
                        // reports as a failed replication with zero rows.
                        if (lst != null)
                        {
                            ds = DataAdapter.JsonDictionaryToDataSet(lst);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The whole exception text is appended, including its type and stack, not
                        // only its message.
                        errors.Add(new Error("Error reading from webservice: " + ex));
                    }
                }
                else
                {
                    errors.Add(new Error("DataReplicator.GetDataFromODataService: Can not determine Access Token"));
                }
            }
            else
            {
                errors.Add(new Error("DataReplicator.GetDataFromODataService: SelectList empty"));
            }
            return ds;
        }

        private SilverUserAccessToken GetSilverUserAccessToken()
        {
            if (userAccessTokenProvider != null)
            {
                // The token is requested for the selected OData domain's Domain and Identifier, so
                // SetupDataAccess must have run first.
                return userAccessTokenProvider.GetUserAccessToken(odataDomain.Domain, odataDomain.Identifier);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps Edm types to the type names given to SQLColumn for inserts. Every integer kind and
        /// Boolean map to "int", and null marks a type that is not inserted.
        /// </summary>
        private string GetSilverDataType(string edmType)
        {
            switch (edmType)
            {
                case "Edm.String":
                    return "string";

                case "Edm.Guid":
                    return "guid";

                case "Edm.Boolean":
                    return "int";

                case "Edm.Byte":
                    return "int";

                case "Edm.TinyInt":
                    return "int";

                case "Edm.Int16":
                    return "int";

                case "Edm.Int32":
                    return "int";

                case "Edm.Int64":
                    return "int";

                case "Edm.DateTime":
                    return "datetime";

                case "Edm.Double":
                    return "float";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps Edm types to SQL Server column types for the ALTER TABLE step. It keeps the same
        /// mapping as the create switch in Replicate and returns an empty string for unmapped
        /// types.
        /// </summary>
        private string GetSQLDataType(string edmType)
        {
            switch (edmType)
            {
                case "Edm.String":
                    return "nvarchar(150)";

                case "Edm.Guid":
                    return "uniqueidentifier";

                case "Edm.Boolean":
                    return "tinyint";

                case "Edm.Byte":
                    return "tinyint";

                case "Edm.Int16":
                    return "smallint";

                case "Edm.Int32":
                    return "int";

                case "Edm.Int64":
                    return "bigint";

                case "Edm.DateTime":
                    return "datetime";

                case "Edm.Double":
                    return "float";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Maps the CLR type of an existing column back to an Edm name, or an empty string if
        /// unknown. Replicate compares only the column names, so this type is informational there.
        /// </summary>
        private string GetEdmType(Type type)
        {
            switch (type.FullName)
            {
                case "System.String":
                    return "Edm.String";

                case "System.Guid":
                    return "Edm.Guid";

                case "System.Boolean":
                    return "Edm.Boolean";

                case "System.Byte":
                    return "Edm.Byte";

                case "System.Int16":
                    return "Edm.Int16";

                case "System.Int32":
                    return "Edm.Int32";

                case "System.Int64":
                    return "Edm.Int64";

                case "System.DateTime":
                    return "Edm.DateTime";

                case "System.Double":
                    return "Edm.Double";

                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Lists the target table's columns as properties, using a schema-only reader so no data
        /// rows are transferred. TOP 1 is SQL Server syntax, and each schema row supplies the
        /// column name, CLR type and nullability.
        /// </summary>
        private List<ExactOnlineProperty> GetPropertyInfo(string targetTable, SilverSolutionDomainOleDB domainOleDB)
        {
            List<ExactOnlineProperty> lst = new List<ExactOnlineProperty>();
            OleDbConnection cnDB = new OleDbConnection();
            OleDbCommand cmd = new OleDbCommand();

            cnDB.ConnectionString = domainOleDB.ConnectionString;
            cnDB.Open();
            cmd.Connection = cnDB;
            cmd.CommandText = "SELECT TOP 1 * FROM " + targetTable;
            DataTable tab;
            OleDbDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
            // Get the list of table fields into the dataTable
            tab = dr.GetSchemaTable();
            foreach (DataRow row in tab.Rows)
            {
                lst.Add(new ExactOnlineProperty((string)row["ColumnName"], GetEdmType((System.Type)row["DataType"]), (bool)row["AllowDBNull"]));
            }
            dr.Close();
            cnDB.Close();
            return lst;
        }

        #region Class Defintions

        // ****************************************
        // Source
        // ****************************************
        private class ExactOnlineEntityTypes
        {
            private XmlDocument docExactOnline = new XmlDocument();
            private List<ExactOnlineEntityType> entityTypes = new List<ExactOnlineEntityType>();
            private Errors errors = new Errors();

            /// <summary>
            /// A failed load is recorded in Errors and leaves the document empty, so every later
            /// GetEntityType returns null. With readAll true, all EntityType nodes are parsed
            /// immediately.
            /// </summary>
            public ExactOnlineEntityTypes(string ExactOnlineFile, bool readAll)
            {
                try
                {
                    // Load XML-file as Dom
                    docExactOnline.Load(ExactOnlineFile);
                    if (readAll)
                    {
                        foreach (XmlNode node in docExactOnline.SelectNodes("ExactOnlineEntityTypes/EntityType"))
                        {
                            entityTypes.Add(new ExactOnlineEntityType(node));
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new Error("Error reading ExactOnline definition: " + ex.Message));
                }
            }

            public ExactOnlineEntityType GetEntityType(string entityName)
            {
                // The cache is searched first, so an entity's XML is parsed at most once per
                // instance.
                ExactOnlineEntityType lRetval = entityTypes.Find(p => p.Name == entityName);
                if (lRetval == null)
                {
                    // The entity name is placed inside the quoted XPath predicate, and only the
                    // first EntityType whose Name attribute matches is used.
                    XmlNode entityTypeNode = docExactOnline.SelectSingleNode("ExactOnlineEntityTypes/EntityType[@Name='" + entityName + "']");
                    if (entityTypeNode != null)
                    {
                        lRetval = new ExactOnlineEntityType(entityTypeNode);
                        // Cached so repeated Replicate calls for the same entity reuse the parsed
                        // definition.
                        entityTypes.Add(lRetval);
                    }
                }
                return lRetval;
            }

            public Errors Errors
            {
                get { return errors; }
            }
        }

        private class ExactOnlineEntityType
        {
            private string name;
            private string serviceName;
            private string key;
            private string methods;
            private List<ExactOnlineProperty> properties = new List<ExactOnlineProperty>();

            public ExactOnlineEntityType()
            {
            }

            public ExactOnlineEntityType(XmlNode nodDefinition)
            {
                if (nodDefinition != null)
                {
                    // All four attributes must exist on the node. A missing one makes Attributes
                    // return null and the Value access throws.
                    this.name = nodDefinition.Attributes["Name"].Value;
                    this.serviceName = nodDefinition.Attributes["serviceName"].Value;
                    this.key = nodDefinition.Attributes["key"].Value;
                    this.methods = nodDefinition.Attributes["methods"].Value;

                    foreach (XmlNode node in nodDefinition.SelectNodes("Property"))
                    {
                        this.properties.Add(new ExactOnlineProperty(node));
                    }

                    // A property used as key should ne nullable = false
                    ExactOnlineProperty prop = properties.Find(p => p.Name == key);
                    // If the key names no listed property, no nullability is changed.
                    if (prop != null)
                    {
                        prop.IsNullable = false;
                    }
                }
            }

            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            public string ServiceName
            {
                get { return this.serviceName; }
                set { this.serviceName = value; }
            }

            public string Key
            {
                get { return this.key; }
                set { this.key = value; }
            }

            public string Methods
            {
                get { return this.methods; }
                set { this.methods = value; }
            }

            public List<ExactOnlineProperty> Properties
            {
                get { return this.properties; }
            }
        }

        private class ExactOnlineProperty
        {
            private string name;
            private string type;
            private bool nullable;

            public ExactOnlineProperty()
            {
            }

            /// <summary>
            /// Used by GetPropertyInfo to describe existing database columns.
            /// </summary>
            public ExactOnlineProperty(string name, string type, bool nullable)
            {
                this.name = name;
                this.type = type;
                this.nullable = nullable;
            }

            public ExactOnlineProperty(XmlNode nodDefinition)
            {
                this.name = nodDefinition.Attributes["Name"].Value;
                this.type = nodDefinition.Attributes["Type"].Value;
                // Nullable only when the attribute reads "true" in any letter case; any other
                // value gives false.
                this.nullable = nodDefinition.Attributes["Nullable"].Value.ToLower() == "true";
            }

            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            public string Type
            {
                get { return this.type; }
                set { this.type = value; }
            }

            public bool IsNullable
            {
                get { return this.nullable; }
                set { this.nullable = value; }
            }
        }

        #endregion Class Defintions
    }
}
