// Stand-in for Privevex.Noah.BusinessAPI, the Noah 4 business API: one client instance each,
// which keeps the user roles put to it in memory.
using System.Collections.Generic;
using NoahSystemCS_SharedLib;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.BusinessAPI
{
    public class BusinessAPI
    {
        private static int instances;
        private readonly int instanceID = ++instances;
        private readonly NoahClient client = new NoahClient();
        public readonly Dictionary<int, UserRights> UserRoles = new Dictionary<int, UserRights>();

        public INoahClient GetNoahClient()
        {
            return client;
        }

        public int GetClientInstanceID()
        {
            return instanceID;
        }

        // Noah 4 has the roles administrator (0), level 1 user (1) and level 2 user (2), for its own instance
        public bool PutUserRoles(int instance, int level, UserRights rights)
        {
            if (instance != instanceID || level < 0 || level > 2)
                return false;
            UserRoles[level] = rights;
            return true;
        }
    }
}
