using System;
using System.Linq;
using Microsoft.Win32;

using BusinessSystemExternalControlsLibrary.Implementation;
namespace MigrationLogic
{
    /// <summary>
    /// This class checks if a current NOAH 3 is available
    /// </summary>
    public class CheckForNoah3
    {
        public const string Noah3RegKey = @"SOFTWARE\Privevex\Noah3";

        /// <summary>
        /// Opened only to test existence and closed at once.
        /// </summary>
        private static bool KeyExists(string key)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (regKey == null)
                    return false;
            }
            return true;
        }

        private static bool IsNoahRegKeyAvailable()
        {
            return KeyExists(Noah3RegKey);
        }

        public static bool checkForNoah3()
        {
            if (!IsNoahRegKeyAvailable() || !CheckForValidNoahVersion(Noah3Version()))
                return false;
            return true;
        }

        public static string Noah3Version()
        {
            string version = GatherSettings.GetNoah3VersionFromRegistry();
            if (version != null)
                return version;
            // The fallback has four numbers but major 0, so checkForNoah3 rejects it.
            return "0;0;0;0";
        }

        /// <summary>
        /// A valid version is a Noah 3 one: "major;minor;revision;patch" of numbers, major 3
        /// </summary>
        public static bool CheckForValidNoahVersion(string version)
        {
            int number;
            string[] parts = (version ?? "").Split(';');
            if (parts.Length != 4 || !parts.All(part => int.TryParse(part, out number)) || parts[0] != "3")
                return false;
            return true;

        }

        /// <summary>
        /// Read application path for 32 bit OS
        /// </summary>
        /// <returns>Returns path to program files x86 folder</returns>
        internal static string Get32BitCommonProgramFilesFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
        }
    }
}
