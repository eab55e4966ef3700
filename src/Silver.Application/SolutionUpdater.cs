/*
 * Works out what must change in each solution database to match its template and records the steps
 * as TableModifications on the solution's tables, ready for DatabaseUpdaterBase.UpdateDatabase.
 * Databases are paired by Identifier, tables by TableName and columns by ColumnName. Solution
 * databases, tables and columns absent from the template are never dropped, and template tables
 * missing from the solution are not created. Changes the target cannot perform, decided by
 * capability flags in CompareDatabaseDefinition, go to Errors instead of the queue, optionally
 * translated through an ITranslation.
 */
using System;
using Silver.Core;
using Silver.Core.Interfaces;

namespace Silver.Application
{
    public class SolutionUpdater
    {
        SolutionDatabases templateDatabases = null;
        ITranslation translation = null;
        Errors errors = new Errors();

        public SolutionUpdater(SolutionDatabases templateDatabases) 
        {
            this.templateDatabases = templateDatabases;
        }

        /// <summary>
        /// Clears errors, compares each template database that has a solution database with the
        /// same Identifier, and returns true when no unsupported change was found. Template
        /// databases without a partner are skipped silently. Queued modifications are not cleared,
        /// so comparing the same solution definitions twice queues column changes twice.
        /// </summary>
        public bool CompareDatabaseDefinitions(SolutionDatabases solutionDatabases)
        {
            errors.Clear();

            foreach (var templateDatabaseDefinition in templateDatabases.DatabaseDefinitions)
            {
                DatabaseDefinition solutionDatabaseDefinition = solutionDatabases.DatabaseDefinitions.Find(p => p.Identifier == templateDatabaseDefinition.Identifier);
                if (solutionDatabaseDefinition != null)
                {
                    CompareDatabaseDefinition(templateDatabaseDefinition, solutionDatabaseDefinition);
                }
            }

            return errors.Count == 0;
        }

        public void CompareDatabaseDefinition(DatabaseDefinition templateDatabaseDefinition, DatabaseDefinition solutionDatabaseDefinition)
        {
            // All four capabilities start enabled, and only an MSSQLSERVER database with
            // EngineEdition 5 turns them off. When they are off, the checks below report errors
            // instead of queuing primary or clustered index changes.
            bool supportsPrimaryIndexChanges = true;
            bool supportsClusteredIndexChanges = true;
            bool supportsDropAndCreatePrimaryIndex = true;
            bool supportsDropAndCreateClusteredIndex = true;

            if (solutionDatabaseDefinition.OleDBType == BusinessEntities.OLEDBTYPES.MSSQLSERVER &&
                solutionDatabaseDefinition.EngineEdition == 5)
            {
                supportsPrimaryIndexChanges = false; // Azure
                supportsClusteredIndexChanges = false; // Azure
                supportsDropAndCreatePrimaryIndex = false; // Azure
                supportsDropAndCreateClusteredIndex = false; // Azure
            }

            foreach (var templateTable in templateDatabaseDefinition.TableList)
            {
                TableDefinition solutionTable = solutionDatabaseDefinition.TableList.Find(p => p.TableName == templateTable.TableName);
                if (solutionTable != null)
                {
                    // A template column missing from the solution table is queued as ADD. A column
                    // that differs by Equals is queued as ALTER unless an index check below blocks
                    // it.
                    foreach (var templateColumn in templateTable.Columns)
                    {
                        ColumnDefinition solutionColumn = solutionTable.Columns.Find(p => p.ColumnName == templateColumn.ColumnName);
                        if (solutionColumn == null)
                        {
                            solutionTable.TableModifications.Add(new TableModification(TableModifier.ADD, templateColumn));
                        }
                        else
                        {
                            if (!solutionColumn.Equals(templateColumn))
                            {                           
                                Error check = null;
                                
                                foreach(var index in solutionTable.Indexes) // check that we are not changing the type of a column in a primary or clustered index
                                {
                                    if (index.IndexKeysContains(solutionColumn)) 
                                    { 
                                        // Only a datatype change touches the index. The index is
                                        // queued for DROP and for ADD, each only when no
                                        // modification of that kind for that index name is queued
                                        // yet, so UpdateDatabase drops it before the alter and
                                        // rebuilds it afterwards. A change of length or
                                        // nullability alone queues no index work.
                                        if (solutionColumn.DataType != templateColumn.DataType) // changing datatype of column
                                        {
                                            // On a target without drop-and-create support for such
                                            // an index, the first blocking index ends the scan,
                                            // and the column's ALTER is replaced by an error.
                                            if (index.IsPrimary && !supportsDropAndCreatePrimaryIndex)
                                            {
                                               check = new Error(string.Format(GetTranslation("Unable to alter datatype of column '{0}.{1}' because it is used in the primary index"), solutionTable.TableName, solutionColumn.ColumnName));
                                               break;
                                            }
                                            if (index.IsClustered && !supportsDropAndCreateClusteredIndex)
                                            {
                                                check = new Error(string.Format(GetTranslation("Unable to alter column '{0}.{1}' because it is used in the clustered index"), solutionTable.TableName, solutionColumn.ColumnName));                                              
                                                break;
                                            }

                                            var indexModifications = solutionTable.TableModifications.FindAll(p => p.Index != null && p.Index.IndexName == index.IndexName);
                                            if (!indexModifications.Exists(p => p.TableModifier == TableModifier.ADD))
                                                solutionTable.TableModifications.Add(new TableModification(TableModifier.ADD, index));

                                            if (!indexModifications.Exists(p => p.TableModifier == TableModifier.DROP))
                                                solutionTable.TableModifications.Add(new TableModification(TableModifier.DROP, index));

                                        }
                                    }
                                }

                                if (check == null)
                                {
                                    solutionTable.TableModifications.Add(new TableModification(TableModifier.ALTER, templateColumn));
                                }
                                else
                                {
                                    this.errors.Add(check);
                                }
                            }
                        }
                    }

                    // A primary template index is matched to whichever index the solution marks
                    // primary, whatever its name. Any other template index is matched by
                    // IndexName.
                    foreach (var templateIndex in templateTable.Indexes)
                    {
                        Error check = null;
                        IndexDefinition solutionIndex;
                        if (templateIndex.IsPrimary)
                        {
                            solutionIndex = solutionTable.Indexes.Find(p => p.IsPrimary);
                        }
                        else
                        {
                            solutionIndex = solutionTable.Indexes.Find(p => p.IndexName == templateIndex.IndexName);
                        }
                        if (solutionIndex == null)
                        {
                            // For a missing index, an error arises only when the target cannot
                            // change the existing index: a clustered template index on a table
                            // that already has one, or a primary template index on a table that
                            // already has a primary key. Otherwise the template index is queued as
                            // ADD.
                            if (templateIndex.IsClustered && solutionTable.ClusteredIndex != null && !supportsClusteredIndexChanges)
                            {
                                check = new Error(string.Format(GetTranslation("Changing the clustered index is not supported: {0}.{1}"), solutionTable.TableName, solutionTable.ClusteredIndex.IndexName));
                            }
                            else if (templateIndex.IsPrimary && solutionTable.PrimaryKey != null && !supportsPrimaryIndexChanges)
                            {
                                check = new Error(string.Format(GetTranslation("Changing the primary index is not supported: {0}.{1}"), solutionTable.TableName, solutionTable.PrimaryKey.IndexName));
                            }
                            
                            if (check == null)
                            {
                                solutionTable.TableModifications.Add(new TableModification(TableModifier.ADD, templateIndex));
                            }
                            else
                            {
                                this.errors.Add(check);
                            }
                            
                        }
                        else
                        {
                            // The clone takes the solution's primary and clustered flags, so
                            // comparing against it ignores those two flags. The index re-added
                            // below therefore keeps the existing primary and clustered setting.
                            IndexDefinition clonedIndex = templateIndex.Clone();
                            clonedIndex.IsPrimary = solutionIndex.IsPrimary; // copy to allow comparison
                            clonedIndex.IsClustered = solutionIndex.IsClustered; // copy to allow comparison

                            // A primary or clustered flag difference is an error only on a target
                            // that cannot change such indexes. Elsewhere it does not by itself
                            // force a rebuild.
                            if (!solutionIndex.Equals(templateIndex))
                            {
                                if (solutionIndex.IsPrimary != templateIndex.IsPrimary && !supportsPrimaryIndexChanges)
                                {
                                    check = new Error(string.Format(GetTranslation("Changing the primary index is not supported: {0}.{1}"), solutionTable.TableName, solutionIndex.IndexName));
                                }
                                else if (solutionIndex.IsClustered != templateIndex.IsClustered && !supportsClusteredIndexChanges)
                                {   
                                    check = new Error(string.Format(GetTranslation("Changing the clustered index is not supported: {0}.{1}"), solutionTable.TableName, solutionIndex.IndexName));
                                }
                            }

                            if (check == null)
                            {
                                // The index is rebuilt, as a DROP of the solution index plus an
                                // ADD of the clone, when it differs in anything besides those
                                // flags or when IndexKeysContains reports a hit against the
                                // table's queued modifications. Each half is skipped if the same
                                // kind is already queued under that name, for example by the
                                // column pass above.
                                if (!solutionIndex.Equals(clonedIndex) || solutionIndex.IndexKeysContains(solutionTable.TableModifications))
                                {
                                    if(!solutionTable.TableModifications.Exists(p=>p.Index != null && p.Index.IndexName == solutionIndex.IndexName && p.TableModifier == TableModifier.DROP))
                                        solutionTable.TableModifications.Add(new TableModification(TableModifier.DROP, solutionIndex));

                                    if (!solutionTable.TableModifications.Exists(p => p.Index != null && p.Index.IndexName == clonedIndex.IndexName && p.TableModifier == TableModifier.ADD))
                                       solutionTable.TableModifications.Add(new TableModification(TableModifier.ADD, clonedIndex));
                                }
                            }
                            else
                            {
                                this.errors.Add(check);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optional; when it is unset, error messages use their text as written.
        /// </summary>
        public ITranslation Translation
        {
            set 
            {
                this.translation = value;
            }
            get
            {
                return this.translation;
            }
        }

        public Errors Errors { get { return this.errors; } }

        private string GetTranslation(string text)
        {
            // Passes the message with both flags false and returns the translation's result.
            // Without a translation the text comes back unchanged.
            if (this.translation != null) return this.translation.GetTranslation(text, false, false);
            else return text;
        }
    }
}
