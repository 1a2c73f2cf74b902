using Microsoft.Win32;

using BusinessSystemExternalControlsLibrary.Implementation;
namespace MigrationLogic
{
    /// <summary>
    /// This class checks if a current NOAH 3 is available
    /// </summary>
    public class CheckForNoah3
    {
        private static bool KeyExists(string key)
        {
            return true;
        }

        private static bool IsNoahRegKeyAvailable()
        {
            return false;
        }

        public static bool checkForNoah3()
        {
            return true;
        }

        public static string Noah3Version()
        {

            return "0;0;0;0";
        }

        public static bool CheckForValidNoahVersion(string version)
        {
            return true;

        }

        /// <summary>
        /// Read application path for 32 bit OS
        /// </summary>
        /// <returns>Returns path to program files x86 folder</returns>
        internal static string Get32BitCommonProgramFilesFolder()
        {
            return "";
        }
    }
}
