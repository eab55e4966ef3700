using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Silver.Application.Tests
{
    /// <summary>
    /// Copies of the sample application folder app/; the SQL Server stand-in keeps its databases in a
    /// folder of this test run.
    /// </summary>
    internal static class Sample
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("SILVER_SQLSERVER_DATA", NewFolder());
        }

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
            string folder = Path.Combine(Path.GetTempPath(), "silver-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string CopyApplication()
        {
            string source = Path.Combine(Root, "app");
            string target = NewFolder();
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
