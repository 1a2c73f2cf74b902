using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using Privevex.Noah.BusinessAPI;
using BusinessSystemExternalControlsLibrary.Implementation;
using System.Security.Principal;
using log4net;
using NoahSystemCS_SharedLib;
using CoreUtil;
namespace MigrationLogic
{
    public partial class ApplySettings
    {
        public bool BreakMigration = false;
        /// <summary>
        /// ApplySettings handles migration process
        /// </summary>
        /// <param name="businessAPI">Business API object</param>
        public ApplySettings(BusinessAPI businessAPI)
        {
            _businessAPI = businessAPI;
            NoahClient = _businessAPI.GetNoahClient();
            NCConnect = NoahClient.GetConnection();

            bsSettings = new BusinessSystemSettings();
            InstanceID = _businessAPI.GetClientInstanceID();
        }

        public event ProgressDelegate ProgressEvent;



        public static void ShowErrorMessage(string msg, string caption)
        {
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
        }

        private Privevex.Noah.ClientIF.INoahClient NoahClient;
        private Privevex.Noah.ClientIF.NoahClientConnect NCConnect;
        private int InstanceID;

        private object DatabaseCommandHandler(object cmd)
        {
            int length = 0;
            string msg = "";
            string caption = "";
            try
            {
                length = int.Parse((cmd as Privevex.Noah.ClientIF.ControlCommand).Command);
                msg = ((cmd as Privevex.Noah.ClientIF.ControlCommand).Parameters[0]);
                caption = ((cmd as Privevex.Noah.ClientIF.ControlCommand).Parameters[1]);
            }
            catch { }
            if (length == 1)
            {
                ShowErrorMessage(msg, caption);
            }
            return (object)length;
        }

        public void StoreInfoSettings(string settingsFile)
        {

        }

        /// <summary>
        /// Store migrated BusinessSystem and Client settings to settings.xml
        /// </summary>
        /// <param name="settingsFile">Path to settings</param>
        public void StoreSettings(string settingsFile)
        {

        }

        private readonly BusinessSystemSettings bsSettings;
        private readonly BusinessAPI _businessAPI;
        /// <summary>
        /// Checks the target DB and write 0 if no data is present.
        /// If old values are presents the table processing done is written
        /// to 1.
        /// </summary>
        public void checkTargetDB()
        {


        }

        /// <summary>
        /// Migrate events etc. actions which does not cause problems although
        /// primary keys change.
        /// </summary>

        public bool MigrateModules()
        {
            return true;
        }

        /// <summary>
        /// Apply stored settings
        /// </summary>
        /// <returns></returns>
        public bool applyStoredSettings()
        {
            return true;

        }

        /// <summary>
        /// Checks whether the client is automatic numbering client or not
        /// </summary>
        /// <returns>True if client is automatic numbering client.
        /// Flase otherwise</returns>
        private bool IsClientAutomaticNumbering()
        {
            return true;
        }

        /// <summary>
        /// Apply stored database settings
        /// </summary>
        /// <returns></returns>
        public bool applyStoredDatabaseSettings()
        {
            return true;
        }

        /// <summary>
        /// Migrate user roles
        /// </summary>
        public void MigrateUserRoles()
        {

        }

        /// <summary>
        /// This function checks if destination database has already some data
        /// copied. If so, this must be respected to finish migration after error
        /// occurs in progress
        /// </summary>
        /// <returns>Table migration start point so restart of migration is possible
        /// after an error occurs while migrating to target database</returns>
        public static bool HasDestinationAlreadyData(string to)
        {

            return true;

        }
        /// <summary>
        /// Database migration code. This will check if destination is
        /// SQL Express and service names and so on are right. After that local database
        /// will be migrated to SQL Express. The database process will run in a thread
        /// so user can watch the progress
        /// </summary>
        /// <param name="from">Current database connection string</param>
        /// <param name="to">Database connection string to migrate to</param>
        /// <param name="path">SQL Express path to save migrated database</param>
        /// <returns>Success of migration</returns>
        public bool MigrateDB(string from, string to, string path)
        {
            return true;
        }

        private void DatabaseMigrationProgressEvent(int totalpct, string currenttable, int tablepct)
        {
          
        }

        /// <summary>
        /// Paste the selected file into migration location in program files
        /// </summary>
        /// <param name="filePath">Selected path</param>
        /// <returns>Success of copy</returns>
        public bool MigrateExternal(string filePath, string to)
        {
            return true;
        }

        /// <summary>
        /// Detect local database by checking registry. 
        /// Check also if a SQL Express instance is still running. If the
        /// sql server process is running SQLEXPRESSPRESENT flag is activated
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DetectLocal(string path)
        {

            return true;
        }

        /// <summary>
        /// Get last used database path from a stored list
        /// </summary>
        /// <param name="paths">List with used database paths</param>
        /// <param name="names">List with named of old paths. Needed when one or more
        /// database connections path were deleted - then found last label will be returned</param>
        /// <param name="lastUsed">Data path next to last in the dropdown combobox</param>
        /// <returns></returns>
        public string GetLastUsedDatabasePath(List<DataHolderClass> paths, List<DataHolderClass> names, string lastUsed)
        {
            if (paths != null)
            {
                int index = -1;
                int count = paths.Count;
                for (int i = 0; i < paths.Count; i++)
                {
                    DataHolderClass lastp = paths[i];
                    int tempInt = GetMatch(lastp.Value, lastUsed);
                    if (tempInt > 0)
                    {
                        index = tempInt;
                    }
                    else
                    {
                        DataHolderClass lastn = names[i];
                        index = GetMatch(lastn.Value, lastUsed);
                    }
                }

                if (index >= 0)
                {
                    count = count - index;
                    lastUsed = paths[count].Value;
                }
            }

            return lastUsed;
        }

        /// <summary>
        /// Returns list with local profiles. Only server connections will be included
        /// </summary>
        /// <param name="paths">List with stored paths in noah_profiles</param>
        /// <returns></returns>
        public List<string> localProfiles(List<DataHolderClass> paths)
        {
            List<string> list = new List<string>();
            foreach (var item in paths)
            {
                list.Add(item.Value);
            }

            return list;
        }

        /// <summary>
        /// Returns the path to migrate Database
        /// </summary>
        /// <returns></returns>
        public string getPathToMigrateDB()
        {

            return "";
        }

        /// <summary>
        /// Get index of word in string
        /// </summary>
        /// <param name="input"></param>
        /// <param name="matchPattern"></param>
        /// <returns>index</returns>
        public int GetMatch(string input, string matchPattern)
        {
            return 0;
        }

        /// <summary>
        /// Calculate schedule time
        /// </summary>        
        /// <param name="day">Day of times execute</param>
        /// <param name="time">Time to execute</param>
        /// <param name="timeSpan">Repeat time</param>
        public DateTime calculateScheduleTime(int day, int time, int timeSpan)
        {
            return DateTime.Now; ;
        }



        /// <summary>
        /// Get DateTime of current day
        /// </summary>
        /// <param name="startDate">Current Date</param>
        /// <param name="desiredDay">Current weekday</param>
        /// <returns></returns>
        public static DateTime GetNextDateForDay(DateTime startDate, DayOfWeek desiredDay)
        {

            return new DateTime();
        }

        /// <summary>
        /// Get desired days to row
        /// </summary>
        /// <param name="current">Current weekday</param>
        /// <param name="desired">Desired weekday</param>
        /// <returns></returns>
        public static Int32 DaysToAdd(DayOfWeek current, DayOfWeek desired)
        {
            return 0;
        }

        /// <summary>
        /// Set a configuration data
        /// </summary>
        /// <param name="scope">Scope</param>
        /// <param name="property">Propertiy</param>
        /// <param name="value">Value to set</param>
        /// <returns>True if worked correctly, false otherwise</returns>
        public bool PutConfigData(string scope, string property, string value)
        {
            return true;

        }

        /// <summary>
        /// Sets a system program setting
        /// </summary>
        /// <param name="dataType">Data type of the item to set</param>
        /// <param name="key1">main key</param>
        /// <param name="key2">sub key</param>
        /// <param name="data">New data to set</param>
        /// <returns>True if worked correctly, false otherwise</returns>
        public bool PutBusinessSystemData(string dataType, int key1, int key2, string data)
        {
            return true;
        }

        /// <summary>
        /// Sets the client numbering
        /// </summary>
        /// <param name="NumberingValue">Data to set</param>
        public bool PutClientNumbering(string NumberingValue)
        {
            return true;
        }

        /// <summary>
        /// Sets the user rights
        /// </summary>
        /// <param name="rights">User rights to set</param>
        public bool PutUserRoles(int level, UserRights rights)
        {
            return true;
        }

        /// <summary>
        /// Gets server name from old database path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string getServerName(string path)
        {

            return "";
        }

        /// <summary>
        /// Get the nth index from string
        /// </summary>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public int GetNthIndex(string s, char t, int n)
        {
            return 0;
        }

        /// <summary>
        /// Convert string to byte array
        /// </summary>
        /// <param name="strXmlData"></param>
        /// <returns></returns>
        public static Byte[] ConvertToByeArray(string strXmlData)
        {
            return null;
        }

        /// <summary>
        /// Start NOAH Service 3 or higher
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Stops NOAH Service 3 or higher
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Restarts NOAH service 3 or higher
        /// </summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Migrate SQL Server project to default profile
        /// </summary>
        /// <returns></returns>
        public bool MakeDefaultServerProfile()
        {
            return true;
        }
        public static void SetMigrationWizardToTrue()
        {

        }

    }
}
