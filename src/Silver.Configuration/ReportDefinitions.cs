/*
 * Parses report-definition XML into objects. A file root yields a template ID, an optional
 * Security element and one ReportDefinition per child. Each definition reads its definition ID,
 * its named business entities, its own Security and optional domain markers. Report reads the same
 * definition ID and domain markers from a solution's Reports/Report entry, so it can be matched to
 * a definition by DefinitionID. All values are read in the constructors.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A report-definitions file (Xml/ReportDefinitions/*.xml): its security and its report definitions
    /// </summary>
    public class ReportDefinitions
    {
        private string fileName = "";
        private string templateID = "";
        /// <summary>
        /// Stays a default SecurityConfiguration when the root has no Security element. Its Method,
        /// Domain and Identifier are then empty strings, so the forwarding properties below never
        /// see a null security object.
        /// </summary>
        private SecurityConfiguration security = new SecurityConfiguration();
        private List<ReportDefinition> reportDefinitionList = new List<ReportDefinition>();

        public ReportDefinitions()
        {
        }

        public ReportDefinitions(XmlDocument document, string fileName)
        {
            this.fileName = fileName;
            // The template ID is read from the document element. The SelectSingleNode and
            // SelectNodes calls below are relative to that element, so only its direct children
            // named Security and ReportDefinition are read.
            templateID = ConfigurationXml.Attribute(document.DocumentElement, "templateID");
            XmlNode nodSecurity = document.DocumentElement.SelectSingleNode("Security");
            if (nodSecurity != null)
            {
                security = new SecurityConfiguration(nodSecurity);
            }
            foreach (XmlNode nodDefinition in document.DocumentElement.SelectNodes("ReportDefinition"))
            {
                reportDefinitionList.Add(new ReportDefinition(nodDefinition));
            }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string TemplateID
        {
            get { return templateID; }
        }

        public List<ReportDefinition> ReportDefinitionList
        {
            get { return reportDefinitionList; }
        }

        /// <summary>
        /// Method, Domain and Identifier forward to the file-level security, not to the security of
        /// any single definition.
        /// </summary>
        public string Method
        {
            get { return security.Method; }
        }

        public string Domain
        {
            get { return security.Domain; }
        }

        public string Identifier
        {
            get { return security.Identifier; }
        }
    }

    /// <summary>
    /// A report definition (ReportDefinition): general, or for the business entities it names
    /// </summary>
    public class ReportDefinition
    {
        private Guid definitionID;
        private List<ReportBusinessEntity> businessEntities = new List<ReportBusinessEntity>();
        private SecurityConfiguration security = new SecurityConfiguration();
        private ReportDomainSumatra domainSumatra = null;
        private ReportDomainMSSR domainMSSR = null;

        public ReportDefinition(XmlNode nodDefinition)
        {
            // When the attribute is not a valid GUID, TryParse leaves definitionID as Guid.Empty.
            // Every definition with a malformed or missing ID then reports the same empty ID.
            Guid.TryParse(ConfigurationXml.Attribute(nodDefinition, "definitionID"), out definitionID);
            // The path goes through the BusinessEntities wrapper, so BusinessEntity elements
            // placed directly under the definition are not read.
            foreach (XmlNode nodBusinessEntity in nodDefinition.SelectNodes("BusinessEntities/BusinessEntity"))
            {
                businessEntities.Add(new ReportBusinessEntity(nodBusinessEntity));
            }
            XmlNode nodSecurity = nodDefinition.SelectSingleNode("Security");
            if (nodSecurity != null)
            {
                security = new SecurityConfiguration(nodSecurity);
            }
            // Both domain objects are presence markers: each is non-null only when its element
            // exists. A definition may have both, either or neither.
            domainSumatra = nodDefinition.SelectSingleNode("DomainSumatra") == null ? null : new ReportDomainSumatra();
            domainMSSR = nodDefinition.SelectSingleNode("DomainMSSR") == null ? null : new ReportDomainMSSR();
        }

        public Guid DefinitionID
        {
            get { return definitionID; }
        }

        public List<ReportBusinessEntity> BusinessEntities
        {
            get { return businessEntities; }
        }

        public SecurityConfiguration Security
        {
            get { return security; }
        }

        public ReportDomainSumatra DomainSumatra
        {
            get { return domainSumatra; }
        }

        public ReportDomainMSSR DomainMSSR
        {
            get { return domainMSSR; }
        }
    }

    /// <summary>
    /// A report of a solution (Reports/Report in its configuration): a report definition placed in the
    /// solution, optionally on a domain of its own
    /// </summary>
    public class Report
    {
        private Guid definitionID;
        private ReportDomainSumatra domainSumatra = null;
        private ReportDomainMSSR domainMSSR = null;

        public Report(XmlNode nodReport)
        {
            // Same rule as ReportDefinition: an unparsable definitionID becomes Guid.Empty.
            Guid.TryParse(ConfigurationXml.Attribute(nodReport, "definitionID"), out definitionID);
            // Position is the only settable value of a report. It starts as the raw text of the
            // position attribute.
            Position = ConfigurationXml.Attribute(nodReport, "position");
            domainSumatra = nodReport.SelectSingleNode("DomainSumatra") == null ? null : new ReportDomainSumatra();
            domainMSSR = nodReport.SelectSingleNode("DomainMSSR") == null ? null : new ReportDomainMSSR();
        }

        public Guid DefinitionID
        {
            get { return definitionID; }
        }

        public string Position { get; set; }

        public ReportDomainSumatra DomainSumatra
        {
            get { return domainSumatra; }
        }

        public ReportDomainMSSR DomainMSSR
        {
            get { return domainMSSR; }
        }
    }

    /// <summary>
    /// A business entity that a report definition is for
    /// </summary>
    public class ReportBusinessEntity
    {
        private string businessEntity = "";

        public ReportBusinessEntity(XmlNode nodBusinessEntity)
        {
            // The entity is identified only by its name attribute. It is not checked against the
            // solution's business entities here.
            businessEntity = ConfigurationXml.Attribute(nodBusinessEntity, "name");
        }

        public string BusinessEntity
        {
            get { return businessEntity; }
        }
    }

    /// <summary>
    /// Reports rendered by Sumatra (DomainSumatra)
    /// </summary>
    public class ReportDomainSumatra
    {
    }

    /// <summary>
    /// Reports rendered by Microsoft SQL Server Reporting Services (DomainMSSR)
    /// </summary>
    public class ReportDomainMSSR
    {
    }
}
