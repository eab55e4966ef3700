/*
 * Gathers DatabaseDefinition objects from one of three sources, chosen by constructor: schema XML
 * files in a template's folder, schema XML files in a solution's folder, or the OLE DB databases
 * listed in a solution configuration. The folder-based constructors record problems in Errors
 * rather than throwing. The list holds whatever loaded before a problem arose. The parameterless
 * constructor leaves both empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Silver.Core;

namespace Silver.Application
{
    public class SolutionDatabases
    {
        List<DatabaseDefinition> databaseDefinitions = new List<DatabaseDefinition>();
        Errors errors = new Errors();

        public SolutionDatabases() { }

        public SolutionDatabases(Configuration.SilverTemplateConfiguration templateConfiguration, string templatesPath)
        {
            // A missing base folder or template subfolder adds one error and loads nothing.
            if (Directory.Exists(templatesPath))
            {
                string templatePath = Path.Combine(templatesPath, templateConfiguration.Name);
                if (Directory.Exists(templatePath))
                {
                    try
                    {
                        // Only files named DatabaseSchema*.xml are read, and a file is kept only
                        // when its root element is DatabaseSchema; other files are skipped without
                        // an error. Any exception, such as malformed XML, ends the whole loop.
                        // Definitions loaded before it stay, later files are not read, and one
                        // error is recorded.
                        foreach (string file in Directory.EnumerateFiles(templatePath, "DatabaseSchema*.xml"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(file);
                            if (doc.DocumentElement.Name == "DatabaseSchema")
                            {
                                DatabaseDefinition databaseDefinition = new DatabaseDefinition(doc.DocumentElement);
                                this.databaseDefinitions.Add(databaseDefinition);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.errors.Add(new Error("Error reading template databasedefinitions: " + e.Message));
                    }
                }
                else
                {
                    this.errors.Add(new Error(string.Format("{0}: {1} ({2})", "Can't locate", "Template folder", templateConfiguration.Name)));
                }
            }
            else
            {
                this.errors.Add(new Error(string.Format("{0}: {1}", "Can't locate", "Template base folder")));
            }
        }

        public SolutionDatabases(Configuration.SilverSolutionConfiguration solutionConfiguration)
        {
            // Builds one definition for each OLE DB domain and loads it from the database itself.
            // A domain whose LoadDefinition returns false is left out and adds nothing to Errors.
            foreach (Configuration.SilverSolutionDomainOleDB solutionDomain in solutionConfiguration.Domains.OleDB)
            {
                var solutionDatabase = new DatabaseDefinition(solutionDomain.Identifier, solutionDomain.ConnectionString, solutionDomain.OleDBType);
                if (solutionDatabase.LoadDefinition())
                {
                    this.databaseDefinitions.Add(solutionDatabase);
                }
            }

        }


        /// <summary>
        /// Uses the same loading rules as the template constructor, applied to the subfolder of
        /// solutionsPath named after the solution.
        /// </summary>
        public SolutionDatabases(Configuration.SilverSolutionConfiguration solutionConfiguration, string solutionsPath)
        {
            if (Directory.Exists(solutionsPath))
            {
                string solutionPath = Path.Combine(solutionsPath, solutionConfiguration.Name);
                if (Directory.Exists(solutionPath))
                {
                    try
                    {
                        foreach (string file in Directory.EnumerateFiles(solutionPath, "DatabaseSchema*.xml"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(file);
                            if (doc.DocumentElement.Name == "DatabaseSchema")
                            {
                                DatabaseDefinition databaseDefinition = new DatabaseDefinition(doc.DocumentElement);
                                this.databaseDefinitions.Add(databaseDefinition);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.errors.Add(new Error("Error reading solution databasedefinitions: " + e.Message));
                    }
                }
                else
                {
                    this.errors.Add(new Error(string.Format("{0}: {1} ({2})", "Can't locate", "Solution folder", solutionConfiguration.Name)));
                }
            }
            else
            {
                this.errors.Add(new Error(string.Format("{0}: {1}", "Can't locate", "Solutions base folder")));
            }
        }


        /// <summary>
        /// Returns the list itself rather than a copy, so callers such as SolutionUpdater work on
        /// the same definitions.
        /// </summary>
        public List<DatabaseDefinition> DatabaseDefinitions { get { return this.databaseDefinitions; } }

        public Errors Errors { get { return this.errors; } }

    }
}
