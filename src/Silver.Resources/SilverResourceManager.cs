/*
 * Reads every .resx file in the Resources folder under the given path and puts each root/data
 * entry's name and value text into one dictionary; without that folder nothing is loaded. A name
 * seen again overwrites the earlier value, and the file order isn't sorted, so which of two files
 * wins isn't fixed.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Silver.Resources
{
    /// <summary>
    /// The text resources of the application: the data of the .resx files in its Resources folder
    /// </summary>
    public class SilverResourceManager
    {
        private Dictionary<string, string> resources = new Dictionary<string, string>();

        public void LoadResources(string physicalApplicationPath)
        {
            string resourcesPath = Path.Combine(physicalApplicationPath, "Resources");
            if (Directory.Exists(resourcesPath))
            {
                foreach (string file in Directory.EnumerateFiles(resourcesPath, "*.resx"))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(file);
                    foreach (XmlNode nodData in document.SelectNodes("root/data"))
                    {
                        resources[nodData.Attributes["name"].Value] = nodData.SelectSingleNode("value").InnerText;
                    }
                }
            }
        }
    }
}
