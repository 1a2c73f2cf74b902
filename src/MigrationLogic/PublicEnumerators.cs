/*
 * Enumerations for the detected database and installation kinds, which GatherSettings stores in
 * DataProperties both as values and as names.
 */
namespace MigrationLogic
{
    public class PublicEnumerators
    {

        public enum CurrDatabaseType
        {
            Access,
            SQL,
            Unknown
        }

        public enum CurrInstallationType
        {
            NonNetwork,
            Server, 
            Client,
            ClientAndServer,
            Unknown
        }

    }
}
