// Stand-in for NoahSystemCS_SharedLib, the Noah shared library: user rights are flags kept as
// numbers, and the program logger hands on to log4net.
using log4net;

namespace NoahSystemCS_SharedLib
{
    [System.Flags]
    public enum UserRights
    {
        None = 0
    }

    public static class ProgLogger
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProgLogger));

        public static void WriteCatch(int level, string source, string type, string message)
        {
            log.ErrorFormat("{0} {1} {2}: {3}", level, source, type, message);
        }
    }
}
