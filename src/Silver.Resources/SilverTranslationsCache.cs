/*
 * Stores an OLE DB connection string and type given when built; this class holds no other state
 * and reads neither value back.
 */
namespace Silver.Resources
{
    /// <summary>
    /// The translations database of a solution
    /// </summary>
    public class SilverTranslationsCache
    {
        private string oleDBConnectionString;
        private string oleDBType;

        public SilverTranslationsCache(string oleDBConnectionString, string oleDBType)
        {
            this.oleDBConnectionString = oleDBConnectionString;
            this.oleDBType = oleDBType;
        }
    }
}
