namespace Silver.Configuration
{
    /// <summary>
    /// Where a solution's configuration is kept
    /// </summary>
    public enum ConfigurationStore
    {
        XmlDocument,
        Session,
        FILE
    }

    /// <summary>
    /// The settings of the running application
    /// </summary>
    public class GlobalConfiguration
    {
        public static GlobalConfiguration Instance { get; set; }

        public string ConfigStore { get; set; }

        public string PhysicalApplicationPath { get; set; }

        public string PhysicalPath { get; set; }
    }
}
