using System.IO;
using System.Xml;

namespace Silver.Security
{
    /// <summary>
    /// The licence file of a solution (Xml/&lt;solution&gt;_Solution.lic)
    /// </summary>
    public class SilverLicenseManager
    {
        private XmlDocument license = null;

        public string Filename(string configurationFileName)
        {
            return configurationFileName.Replace(".xml", ".lic");
        }

        public void Load(string physicalApplicationPath, string licenseFileName)
        {
            string path = Path.Combine(physicalApplicationPath, "Xml", licenseFileName);
            license = null;
            if (File.Exists(path))
            {
                license = new XmlDocument();
                license.Load(path);
            }
        }
    }

    /// <summary>
    /// The sessions of the application's web service, by session ID
    /// </summary>
    public class WebServiceSessions
    {
        private static readonly WebServiceSessions instance = new WebServiceSessions();

        public static WebServiceSessions Instance
        {
            get { return instance; }
        }
    }
}
