using System.Collections.Generic;

namespace Silver.Cache
{
    /// <summary>
    /// Creates and drops the caches of the solutions
    /// </summary>
    public static class CacheManager
    {
        public static void InitAllCache()
        {
            SilverBusinessRulesCache.Instance.Clear();
        }

        public static void CreateAllCache(string solutionName)
        {
            SilverBusinessRulesCache.Instance.Create(solutionName);
        }

        public static void RemoveAllCache(string solutionName)
        {
            SilverBusinessRulesCache.Instance.RemoveAll(solutionName);
        }
    }

    /// <summary>
    /// The business-rule values that each solution caches
    /// </summary>
    public class SilverBusinessRulesCache : Dictionary<string, Dictionary<string, object>>
    {
        private static readonly SilverBusinessRulesCache instance = new SilverBusinessRulesCache();

        public static SilverBusinessRulesCache Instance
        {
            get { return instance; }
        }

        public void Create(string solutionName)
        {
            this[solutionName] = new Dictionary<string, object>();
        }

        public void RemoveAll(string solutionName)
        {
            Remove(solutionName);
        }
    }

    /// <summary>
    /// The sessions of the users signed in with an access token, by token
    /// </summary>
    public class SilverUserAccessTokenCache
    {
    }
}
