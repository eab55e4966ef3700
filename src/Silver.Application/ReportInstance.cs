/*
 * Wraps one report together with its definition and, when a configuration enricher is supplied,
 * resolves the business-entity security, the basement call security and the business-entity
 * configurations that the definition refers to. The constructors do all lookups once, and the
 * properties then read the cached results. The domain properties fall back from the report to its
 * definition. The four-argument constructor also narrows the instance to one named business
 * entity, which ReportBusinessEntity and BusinessEntityConfiguration match by name.
 */
using System.Collections.Generic;
using Silver.Configuration;

namespace Silver.Application
{
    public class ReportInstance
    {
        /// <summary>
        /// Holds the per-report values such as Position and the domain overrides; setting Position
        /// writes straight through to this object.
        /// </summary>
        private Report report;
        private ReportDefinition reportDefinition;

        /// <summary>
        /// Set only by the four-argument constructor; with the three-argument one it stays empty
        /// and reportBusinessEntity stays null.
        /// </summary>
        private string businessEntityName = "";
        private ReportBusinessEntity reportBusinessEntity = null;

        /// <summary>
        /// Receives the Name of the configuration resolved from the definition's security entity,
        /// not the requested entity string; it stays empty when no enricher is given or the lookup
        /// returns null.
        /// </summary>
        private string businessControllerSecurity = "";

        private BusinessEntitySecurity businessEntitySecurity = null;
        private BasementCallConfiguration basementCallSecurity = null;
        /// <summary>
        /// Filled in the order of the definition's BusinessEntities; entities the enricher cannot
        /// resolve are skipped, so this list can be shorter than the definition's list.
        /// </summary>
        private List<BusinessEntityConfiguration> businessEntityConfigurations = new List<BusinessEntityConfiguration>();

        public ReportInstance(Report report, ReportDefinition reportDefinition, IConfigurationEnricher configurationEnricher)
        {
            this.report = report;
            this.reportDefinition = reportDefinition;
            // Without an enricher, every security field keeps its default and the configuration
            // list stays empty.
            if (configurationEnricher != null)
            {
                // BusinessEntitySecurity must be non-null here; an empty string skips the lookup.
                if (this.reportDefinition.Security.BusinessEntitySecurity.Length > 0)
                {
                    BusinessEntityConfiguration businessEntityConfiguration = configurationEnricher.GetBusinessEntity(this.reportDefinition.Security.BusinessEntitySecurity);
                    if (businessEntityConfiguration != null)
                    {
                        this.businessEntitySecurity = businessEntityConfiguration.Security;
                        this.businessControllerSecurity = businessEntityConfiguration.Name;
                    }
                }
                // Only null is tested, so an empty method name is still passed to GetBasementCall.
                if (this.reportDefinition.Security.Method != null)
                {
                    this.basementCallSecurity = configurationEnricher.GetBasementCall(this.reportDefinition.Security.Method);
                }
                foreach (ReportBusinessEntity reportBusinessEntity in reportDefinition.BusinessEntities)
                {
                    BusinessEntityConfiguration businessEntityConfiguration = configurationEnricher.GetBusinessEntity(reportBusinessEntity.BusinessEntity);
                    if (businessEntityConfiguration != null)
                    {
                        this.businessEntityConfigurations.Add(businessEntityConfiguration);
                    }
                }
            }
        }

        /// <summary>
        /// The chained constructor runs first, so all enricher lookups are complete before the
        /// entity name is applied.
        /// </summary>
        public ReportInstance(Report report, ReportDefinition reportDefinition, IConfigurationEnricher configurationEnricher, string businessEntityName) : this(report, reportDefinition, configurationEnricher)
        {
            // List.Find returns null when no definition entity has this name, and the first match
            // when several do.
            this.reportBusinessEntity = reportDefinition.BusinessEntities.Find(p => p.BusinessEntity == businessEntityName);
            this.businessEntityName = businessEntityName;
        }

        public ReportDefinition ReportDefinition { get => reportDefinition; }

        public string BusinessControllerSecurity { get => businessControllerSecurity; }
        public BusinessEntitySecurity BusinessEntitySecurity { get => businessEntitySecurity; }
        public BasementCallConfiguration BasementCallSecurity { get => basementCallSecurity; }
        public ReportBusinessEntity ReportBusinessEntity { get => reportBusinessEntity; }
        public string BusinessEntityName { get => businessEntityName; }

        public string Position { get => report.Position; set => report.Position = value; }
        public ReportDomainSumatra DomainSumatra
        {
            get
            {
                // The report's own value wins; the result is null only when both the report and
                // the definition have none.
                if (report.DomainSumatra != null)
                    return report.DomainSumatra;
                else
                    if (reportDefinition.DomainSumatra != null)
                    return reportDefinition.DomainSumatra;
                else
                    return null;
            }
        }
        public ReportDomainMSSR DomainMSSR
        {
            get
            {
                if (report.DomainMSSR != null)
                    return report.DomainMSSR;
                else
                    if (reportDefinition.DomainMSSR != null)
                    return reportDefinition.DomainMSSR;
                else
                    return null;
            }
        }

        public BusinessEntityConfiguration BusinessEntityConfiguration
        {
            get
            {
                // Searches the resolved configurations by Name, so this is null without an
                // enricher, without an entity name, or when that entity could not be resolved.
                return this.businessEntityConfigurations.Find(p => p.Name == businessEntityName);
            }
        }

        /// <summary>
        /// Returns the same value as BusinessEntityName.
        /// </summary>
        public string BusinessControllerName => businessEntityName;
    }
}
