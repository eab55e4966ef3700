using Silver.BusinessEntities;

namespace Silver.Security
{
    public enum SessionTypes
    {
        User,
        Partner
    }

    /// <summary>
    /// A signed-in user on a solution; the host signs users in and hands the session in
    /// </summary>
    public class SilverUserSession
    {
        private string currentSolution;
        private BusinessEntityProperties securityProperties;

        public SilverUserSession(string currentSolution, BusinessEntityProperties securityProperties)
        {
            this.currentSolution = currentSolution;
            this.securityProperties = securityProperties;
        }

        public BusinessEntityProperties GetSecurityProperties()
        {
            return securityProperties;
        }

        public string CurrentSolution
        {
            get { return currentSolution; }
        }
    }
}
