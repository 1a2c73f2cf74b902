// Stand-in for Privevex.Noah.ClientIF, the Noah 4 client interface: the connection keeps the
// configuration data put to it in memory, and commands carry a code with their parameters.
using System.Collections.Generic;

namespace Privevex.Noah.ClientIF
{
    public interface INoahClient
    {
        NoahClientConnect GetConnection();
    }

    public class NoahClient : INoahClient
    {
        private readonly NoahClientConnect connection = new NoahClientConnect();

        public NoahClientConnect GetConnection()
        {
            return connection;
        }
    }

    public class NoahClientConnect
    {
        private readonly Dictionary<string, string> configData = new Dictionary<string, string>();

        // Noah 4 refuses a value without scope or property, and a missing value
        public bool PutConfigData(string scope, string property, string value)
        {
            if (string.IsNullOrEmpty(scope) || string.IsNullOrEmpty(property) || value == null)
                return false;
            configData[scope + "/" + property] = value;
            return true;
        }

        public string GetConfigData(string scope, string property)
        {
            string value;
            configData.TryGetValue(scope + "/" + property, out value);
            return value;
        }
    }

    public class ControlCommand
    {
        public ControlCommand(string command, params string[] parameters)
        {
            Command = command;
            Parameters = parameters;
        }

        public string Command { get; private set; }
        public string[] Parameters { get; private set; }
    }
}
