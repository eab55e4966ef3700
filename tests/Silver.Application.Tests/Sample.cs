using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Silver.Application.Tests
{
    /// <summary>
    /// Copies of the sample application folder app/; the SQL Server stand-in keeps the databases of
    /// each copy in a folder of its own (the tests run one at a time).
    /// </summary>
    internal static class Sample
    {
        /// <summary>
        /// Runs once when the assembly loads, so tests that never call CopyApplication also get a
        /// data folder of their own.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("SILVER_SQLSERVER_DATA", NewFolder());
        }

        /// <summary>
        /// Walks up from the output folder to the one holding Silver.sln, so the tests must run
        /// from below the repository root.
        /// </summary>
        public static string Root
        {
            get
            {
                string directory = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(directory, "Silver.sln")))
                {
                    directory = Path.GetDirectoryName(directory);
                }
                return directory;
            }
        }

        public static string NewFolder()
        {
            // A new GUID on each call keeps every folder apart. Nothing here deletes them.
            string folder = Path.Combine(Path.GetTempPath(), "silver-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A copy of app/ with its central database, and the databases of app/Database that are named
        /// </summary>
        public static string CopyApplication(params string[] databases)
        {
            // Switched before any database is created, so each copy starts with no databases. The
            // variable is process-wide.
            Environment.SetEnvironmentVariable("SILVER_SQLSERVER_DATA", NewFolder());
            string folder = CopyFiles();
            CreateDatabase(folder, "SilverCentral");
            foreach (string database in databases)
            {
                CreateDatabase(folder, database);
            }
            return folder;
        }

        /// <summary>
        /// Creates a database on the stand-in and runs a script in it (by default the one of app/Database)
        /// </summary>
        public static void CreateDatabase(string folder, string database, string script = null)
        {
            SqlConnection master = new SqlConnection("Server=localhost;database=master");
            master.Open();
            new SqlCommand("CREATE DATABASE [" + database + "]", master).ExecuteNonQuery();
            master.Close();
            SqlConnection connection = new SqlConnection("Server=localhost;database=" + database);
            connection.Open();
            // Without a script, the copy's Database/<name>.sql runs as a single command, e.g.
            // Database/Silver_Demo.sql for Silver_Demo.
            new SqlCommand(script ?? File.ReadAllText(Path.Combine(folder, "Database", database + ".sql")), connection).ExecuteNonQuery();
            connection.Close();
        }

        private static string CopyFiles()
        {
            string source = Path.Combine(Root, "app");
            string target = NewFolder();
            // Only files are enumerated, so empty folders of app/ are not recreated in the copy.
            foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }
    }
}
