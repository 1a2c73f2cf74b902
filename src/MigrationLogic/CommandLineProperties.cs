/*
 * Holds five switches as static booleans, so every caller in the process reads and writes the same
 * values. Each property only passes its field through, with no checks between switches.
 */
using System.Windows;

namespace MigrationLogic
{
    public class CommandLineProperties
    {
        /// <summary>
        /// Every field starts false, so a switch nobody sets stays off.
        /// </summary>
        private static bool silentMode = false;

        private static bool modules = false;

        private static bool settings = false;

        private static bool database = false;

        private static bool externalMigration = false;

        /// <summary>
        /// The accessors take no lock, so a reader sees whichever assignment ran last.
        /// </summary>
        public static bool SilentMode
        {
            get
            {
                return silentMode;
            }
            set
            {
                silentMode = value;
            }
        }

        public static bool Modules
        {
            get
            {
                return modules;
            }
            set { modules = value; }
        }

        public static bool Settings
        {
            get
            {
                return settings;
            }
            set { settings = value; }
        }

        public static bool Database
        {
            get
            {
                return database;
            }
            set { database = value; }
        }

        public static bool ExternalMigration
        {
            get
            {
                return externalMigration;
            }
            set { externalMigration = value; }
        }
    }
}
