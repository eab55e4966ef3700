// The host's part: start the application on a folder (default app/) and print what loaded.
using System;
using System.Data.OleDb;
using System.IO;
using System.Xml;
using Microsoft.Data.SqlClient;
using Silver.Application;
using Silver.Core;

// A relative path, including the default "app", is made absolute against the current working
// directory.
string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "app");

// the central database named in SilverApplication.xml is created from its script when it is missing
XmlDocument applicationDocument = new XmlDocument();
applicationDocument.Load(Path.Combine(folder, "Xml", "SilverApplication.xml"));
// The XPath picks the connectionString attribute of the AccessController element. The file must
// have it, or Value is read from null.
string centralConnectionString = applicationDocument.SelectSingleNode("SilverApplication/AccessController/@connectionString").Value;
// Opening and closing a connection only probes the database. Any OleDbException on the way is
// treated as "database missing".
try
{
    OleDbConnection central = new OleDbConnection(centralConnectionString);
    central.Open();
    central.Close();
}
catch (OleDbException)
{
    // The same connection string is parsed again to get the server and the catalog name for the
    // SqlClient calls.
    OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder(centralConnectionString);
    string server = builder["Data Source"].ToString();
    string database = builder["Initial Catalog"].ToString();
    // Connects to master, because the missing catalog cannot be opened yet.
    SqlConnection master = new SqlConnection("Server=" + server + ";database=master");
    master.Open();
    new SqlCommand("CREATE DATABASE [" + database + "]", master).ExecuteNonQuery();
    master.Close();
    SqlConnection connection = new SqlConnection("Server=" + server + ";database=" + database);
    connection.Open();
    // The script is read from Database/<catalog>.sql and sent to the new database as one command.
    new SqlCommand(File.ReadAllText(Path.Combine(folder, "Database", database + ".sql")), connection).ExecuteNonQuery();
    connection.Close();
    Console.WriteLine("Created the central database " + database);
}

// Runs only after the central database exists, so loading the application can use it.
SilverApplication.InitiateInstance(folder);

Console.WriteLine();
foreach (SilverSolution solution in SilverApplication.Instance.Solutions)
{
    Console.WriteLine(string.Format("Solution {0} {1} ({2}), configuration {3}, {4} error(s)", solution.Configuration.Name, solution.Configuration.Version,
        solution.Configuration.Active ? "active" : "inactive", solution.Configuration.BusinessControllersConfigurationFile, solution.Errors.Count));
    foreach (Error error in solution.Errors)
    {
        // A solution's errors are indented beneath that solution's summary line.
        Console.WriteLine("  " + error.Message);
    }
}
// Application-wide errors are printed after every solution's errors.
foreach (Error error in SilverApplication.Instance.Errors)
{
    Console.WriteLine("Error: " + error.Message);
}
