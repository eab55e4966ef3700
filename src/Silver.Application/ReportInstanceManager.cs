/*
 * Builds `ReportInstance` objects on demand by pairing each `Report` with the `ReportDefinition`
 * that shares its `DefinitionID`, and keeps every instance it creates in a cache so later requests
 * get the same object back. Each lookup checks the cache first, then the report list, then the
 * definitions, and creates and caches an instance only when both a report and a matching
 * definition exist. A definition with no business entities gives a general report, while one that
 * lists entities gives per-entity reports. The security configuration is built lazily from the
 * definitions' method, domain and identifier, then passed through the same enricher the instances
 * receive.
 */
using System;
using System.Collections.Generic;

using Silver.BusinessEntities;
using Silver.BusinessControllers;
using Silver.Core;
using Silver.Configuration;
using Silver.Security;

namespace Silver.Application
{
    public class ReportInstanceManager
    {
        private ReportDefinitions reportDefinitions = new ReportDefinitions();
        private List<Report> reportList = new List<Report>();
        /// <summary>
        /// Cache shared by all `GetReport` and list methods. An instance added here is reused by
        /// any later lookup that matches it, whichever method created it.
        /// </summary>
        private List<ReportInstance> reportInstances = new List<ReportInstance>();
        /// <summary>
        /// Stays null until the `SecurityConfiguration` getter first runs with a non-empty
        /// `Method`.
        /// </summary>
        private SecurityConfiguration securityConfiguration = null;
        private IConfigurationEnricher configurationEnricher = null;

        /// <summary>
        /// With the default, empty report list, every `GetReport` call returns null and both list
        /// methods return empty lists.
        /// </summary>
        public ReportInstanceManager()
        {
        }


        /// <summary>
        /// The given list reference is kept as is, so reports added to it later by the caller are
        /// seen by later lookups. The instance cache always starts empty.
        /// </summary>
        public ReportInstanceManager(ReportDefinitions reportDefinitions, List<Report> reportList, IConfigurationEnricher configurationEnricher)
        {
            this.reportDefinitions = reportDefinitions;
            this.reportList = reportList;
            this.configurationEnricher = configurationEnricher;
        }

        /// <summary>
        /// Returns null for `Guid.Empty` or when no definition has that ID. The cache is not
        /// consulted.
        /// </summary>
        public ReportDefinition GetReportDefinition(Guid definitionID)
        {
            if (definitionID != Guid.Empty)
            {
                return reportDefinitions.ReportDefinitionList.Find(p => p.DefinitionID == definitionID);
            }
            else
            {
                return null;
            }
        }

        public ReportInstance GetReport(Guid definitionID)
        {
            if (definitionID != Guid.Empty)
            {
                // The cache match uses only the ID, so an instance created earlier for a specific
                // entity by the two-argument overload is returned here too.
                ReportInstance lRetval = reportInstances.Find(p => p.ReportDefinition.DefinitionID == definitionID);
                if (lRetval == null)
                {
                    Report report = reportList.Find(p => p.DefinitionID == definitionID);
                    // If the report or its definition is missing, null is returned and nothing is
                    // cached, so the next call searches again.
                    if (report != null)
                    {
                        ReportDefinition reportDefinition = reportDefinitions.ReportDefinitionList.Find(p => p.DefinitionID == definitionID);
                        if (reportDefinition != null)
                        {
                            // When a definition lists entities, the instance is bound to the first
                            // one. For example, entities [Customer, Order] give an instance for
                            // Customer.
                            if (reportDefinition.BusinessEntities.Count > 0)
                                lRetval = new ReportInstance(report, reportDefinition, configurationEnricher, reportDefinition.BusinessEntities[0].BusinessEntity);
                            else
                                lRetval = new ReportInstance(report, reportDefinition, configurationEnricher);
                            reportInstances.Add(lRetval);
                        }
                    }
                }
                return lRetval;
            } else
            {
                return null;
            }
        }

        public ReportInstance GetReport(Guid definitionID, string businessEntityName)
        {
            // An empty name returns null without searching.
            if (definitionID != Guid.Empty && businessEntityName.Length > 0)
            {
                ReportInstance lRetval = reportInstances.Find(p => p.ReportDefinition.DefinitionID == definitionID && p.BusinessEntityName == businessEntityName);
                if (lRetval == null)
                {
                    Report report = reportList.Find(p => p.DefinitionID == definitionID);
                    if (report != null)
                    {
                        // The definition must both have the ID and list this entity, so a general
                        // definition with no entities yields null here.
                        ReportDefinition reportDefinition = reportDefinitions.ReportDefinitionList.Find(p => p.DefinitionID == definitionID && p.BusinessEntities.Exists(q => q.BusinessEntity == businessEntityName));
                        if (reportDefinition != null)
                        {
                            lRetval = new ReportInstance(report, reportDefinition, configurationEnricher, businessEntityName);
                            reportInstances.Add(lRetval);
                        }
                    }
                }
                return lRetval;
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one instance per report whose definition lists no business entities, creating
        /// and caching any that are missing.
        /// </summary>
        public List<ReportInstance> GetGeneralReports()
        {
            List<ReportInstance> lstRetval = new List<ReportInstance>();
            foreach (Report report in reportList)
            {
                ReportInstance reportInstance = reportInstances.Find(p => p.ReportDefinition.DefinitionID == report.DefinitionID);
                if (reportInstance == null)
                {
                    ReportDefinition reportDefinition = reportDefinitions.ReportDefinitionList.Find(p => p.DefinitionID == report.DefinitionID);
                    if (reportDefinition != null)
                    {
                        if (reportDefinition.BusinessEntities.Count == 0)
                        {
                            reportInstance = new ReportInstance(report, reportDefinition, configurationEnricher);
                            reportInstances.Add(reportInstance);
                            lstRetval.Add(reportInstance);
                        }
                    }
                }
                else
                {
                    // A cached instance found by ID alone may belong to an entity-bound
                    // definition. The check here keeps such instances out of the general list.
                    if (reportInstance.ReportDefinition.BusinessEntities.Count == 0)
                    {
                        lstRetval.Add(reportInstance);
                    }
                }
            }

            return lstRetval;
        }

        /// <summary>
        /// Returns the instances for every report whose definition lists this entity, reusing
        /// cached ones and creating the rest. An empty name gives an empty list.
        /// </summary>
        public List<ReportInstance> GetBusinesEntityReports(string businessEntityName)
        {
            List<ReportInstance> lstRetval = new List<ReportInstance>();
            if (businessEntityName.Length > 0)
            {
                foreach (Report report in reportList)
                {
                    ReportInstance reportInstance = reportInstances.Find(p => p.ReportDefinition.DefinitionID == report.DefinitionID && p.BusinessEntityName == businessEntityName);
                    if (reportInstance == null)
                    {
                        ReportDefinition reportDefinition = reportDefinitions.ReportDefinitionList.Find(p => p.DefinitionID == report.DefinitionID && p.BusinessEntities.Exists(q => q.BusinessEntity == businessEntityName));
                        if (reportDefinition != null)
                        {
                            reportInstance = new ReportInstance(report, reportDefinition, configurationEnricher, businessEntityName);
                            reportInstances.Add(reportInstance);
                            lstRetval.Add(reportInstance);
                        }
                    }
                    else
                    {
                        lstRetval.Add(reportInstance);
                    }
                }
            }
            return lstRetval;
        }

        public SecurityConfiguration SecurityConfiguration
        {
            get
            {
                // Once built, the same object is returned on every later call. When `Method` is
                // empty nothing is stored, so null is returned and the check runs again on each
                // call.
                if (securityConfiguration == null)
                {
                    if (reportDefinitions.Method.Length > 0)
                    {
                        securityConfiguration = new SecurityConfiguration();
                        securityConfiguration.Method = reportDefinitions.Method;
                        securityConfiguration.Domain = reportDefinitions.Domain;
                        securityConfiguration.Identifier = reportDefinitions.Identifier;
                        // Enrichment runs once, on the newly built object, using the enricher
                        // given at construction, which is null with the default constructor.
                        securityConfiguration.EnrichConfiguration(configurationEnricher);
                    }
                }
                return securityConfiguration;
            }
        }
        /// <summary>
        /// Exposes the same definitions object that all lookups in this class search.
        /// </summary>
        public ReportDefinitions ReportDefinitions
        {
            get
            {
                return reportDefinitions;
            }
        }
    }
}
