/*
 * Models the JSON building file of a solution. It turns the business-entity names listed there
 * into resolved configurations through an enricher.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Silver.Models;
using Silver.Models.Actions;
using Silver.Models.Dashboard.Grid;

namespace Silver.Configuration
{
    /// <summary>
    /// The building file of a solution (Xml/&lt;solution&gt;_Solution.json)
    /// </summary>
    public class SolutionConfigurations
    {
        public List<ActionModel> Actions { get; set; } = new List<ActionModel>();

        public List<GridLayoutModel> BusinessEntityGridLayouts { get; set; } = new List<GridLayoutModel>();

        public List<GridLayoutModel> UserDashboardLayouts { get; set; } = new List<GridLayoutModel>();

        public List<CustomStylingModel> CustomStylings { get; set; } = new List<CustomStylingModel>();

        public List<BeCard> BusinessEntityCards { get; set; } = new List<BeCard>();

        public BuildingConfiguration Building { get; set; } = new BuildingConfiguration();
    }

    /// <summary>
    /// The building of a solution: its name, version and the business entities it shows
    /// </summary>
    public class BuildingConfiguration
    {
        public BuildingConfiguration()
        {
        }

        /// <summary>
        /// Copies the names into a new list, so changing the copy's BusinessEntities leaves the
        /// source unchanged. The resolved configurations are not copied, so the copy starts with an
        /// empty list.
        /// </summary>
        public BuildingConfiguration(BuildingConfiguration building)
        {
            Name = building.Name;
            Version = building.Version;
            BusinessEntities = new List<string>(building.BusinessEntities);
        }

        /// <summary>
        /// Resolves the business entities in the solution's configuration
        /// </summary>
        public void EnrichConfiguration(IConfigurationEnricher configurationEnricher)
        {
            // Unresolved names are dropped. For example, names A, B and C with B unresolved give
            // configurations for A and C, in that order.
            BusinessEntityConfigurations = BusinessEntities.ConvertAll(p => configurationEnricher.GetBusinessEntity(p)).FindAll(p => p != null);
        }

        public string Name { get; set; }

        public string Version { get; set; }

        public List<string> BusinessEntities { get; set; } = new List<string>();

        /// <summary>
        /// Only EnrichConfiguration fills this property, so it stays out of the JSON and is empty
        /// until that call.
        /// </summary>
        [JsonIgnore]
        public List<BusinessEntityConfiguration> BusinessEntityConfigurations { get; private set; } = new List<BusinessEntityConfiguration>();
    }
}
