/*
 * Appends lines stamped with local time to one file. The constructor creates the folder, and each
 * line opens, writes and closes the file, which the first line creates. The footer line ends with
 * an extra blank line.
 */
using System;
using System.IO;

namespace Silver.Core
{
    /// <summary>
    /// A trace file in a folder: a header, timed lines and a footer
    /// </summary>
    public class SilverTrace
    {
        private string traceFile = "";

        public SilverTrace(string directory, string fileName)
        {
            Directory.CreateDirectory(directory);
            traceFile = Path.Combine(directory, fileName);
        }

        public void AppendHeader()
        {
            AppendLine("Trace started");
        }

        public void AppendLine(string text)
        {
            File.AppendAllText(traceFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + text + Environment.NewLine);
        }

        public void AppendFooter()
        {
            AppendLine("Trace ended" + Environment.NewLine);
        }
    }
}
