// Stand-in for BusinessSystemExternalControlsLibrary.Implementation, the Noah 4 business system
// settings: the data put through any instance is kept in memory for the whole business system.
using System.Collections.Generic;

namespace BusinessSystemExternalControlsLibrary.Implementation
{
    public class BusinessSystemSettings
    {
        private static readonly Dictionary<string, string> data = new Dictionary<string, string>();

        // Noah 4 refuses data without a data type, and missing data
        public bool PutBusinessSystemData(string dataType, int key1, int key2, string value)
        {
            if (string.IsNullOrEmpty(dataType) || value == null)
                return false;
            data[dataType + "/" + key1 + "/" + key2] = value;
            return true;
        }

        public string GetBusinessSystemData(string dataType, int key1, int key2)
        {
            string value;
            data.TryGetValue(dataType + "/" + key1 + "/" + key2, out value);
            return value;
        }
    }
}
