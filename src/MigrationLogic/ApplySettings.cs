using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using NoahLegacyDatabaseReader;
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
        /// <summary>
        /// Copied into the copier's Stop flag when a copy starts and on each progress report, so
        /// setting it ends a copy at its next row.
        /// </summary>
        public bool BreakMigration = false;
        private const string Noah4RegKey = @"SOFTWARE\Privevex\Noah4";
        private static readonly string[] ModuleTables = { "Events", "Actions" };
        /// <summary>
        /// Kept in a field so the progress handler can pass BreakMigration on to the running
        /// copier.
        /// </summary>
        private DatabaseCopier copier;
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
            // No owner window is given, as this can be reached from the copy thread.
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Yes, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
        }

        private Privevex.Noah.ClientIF.INoahClient NoahClient;
        private Privevex.Noah.ClientIF.NoahClientConnect NCConnect;
        private int InstanceID;

        /// <summary>
        /// Expects a ControlCommand with a numeric code and message and caption parameters. Read
        /// failures are swallowed: a bad code leaves 0 and shows nothing, and too few parameters
        /// keep the parsed code with empty text. Only code 1 shows a box.
        /// </summary>
        private object DatabaseCommandHandler(object cmd)
        {
            int command = 0;
            string msg = "";
            string caption = "";
            try
            {
                command = int.Parse((cmd as Privevex.Noah.ClientIF.ControlCommand).Command);
                msg = ((cmd as Privevex.Noah.ClientIF.ControlCommand).Parameters[0]);
                caption = ((cmd as Privevex.Noah.ClientIF.ControlCommand).Parameters[1]);
            }
            catch { }
            if (command == 1)
            {
                ShowErrorMessage(msg, caption);
            }
            return command;
        }

        /// <summary>
        /// Shares the file with StoreSettings; each call replaces only the elements of its own
        /// names.
        /// </summary>
        public void StoreInfoSettings(string settingsFile)
        {
            StoreValues(settingsFile, DataProperties.NoahValueNames);
        }

        /// <summary>
        /// Store migrated BusinessSystem and Client settings to settings.xml
        /// </summary>
        /// <param name="settingsFile">Path to settings</param>
        public void StoreSettings(string settingsFile)
        {
            StoreValues(settingsFile, DataProperties.SettingNames);
        }

        /// <summary>
        /// Write one element per DataProperties name into the settings file, keeping the other elements
        /// </summary>
        private static void StoreValues(string settingsFile, string[] names)
        {
            // The path must contain a directory part, as CreateDirectory rejects the empty name a
            // bare file name gives.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            // Loading the existing file keeps the elements written for other names.
            XElement settings = File.Exists(settingsFile) ? XElement.Load(settingsFile) : new XElement("MigrationSettings");
            foreach (string name in names)
            {
                // Removed first so a rerun never duplicates an element; a null value thereby
                // leaves the name absent.
                settings.Elements(name).Remove();
                object value = DataProperties.Get(name);
                // Lists become Value children with an Identifier attribute, e.g. <Name><Value
                // Identifier="3">text</Value></Name>, the shape applyStoredSettings reads back.
                if (value is List<DataHolderClass>)
                    settings.Add(new XElement(name, ((List<DataHolderClass>)value).Select(item => new XElement("Value", new XAttribute("Identifier", item.Identifier), item.Value))));
                else if (value != null)
                    settings.Add(new XElement(name, value));
            }
            settings.Save(settingsFile);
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
            // 1 when any table of the target already holds a row, else 0.
            PutConfigData("Database", "TableProcessingDone", HasDestinationAlreadyData(DataProperties.TargetDB) ? "1" : "0");

        }

        /// <summary>
        /// Migrate events etc. actions which does not cause problems although
        /// primary keys change.
        /// </summary>

        public bool MigrateModules()
        {
            // Only the ModuleTables present in the source, in source order. MigrateDB leaves these
            // out, so each table is copied by one of the two. No resume check is made here.
            string from = getPathToMigrateDB();
            return CopyTables(from, DataProperties.TargetDB, DatabaseReader.GetTables(from).Intersect(ModuleTables).ToList());
        }

        /// <summary>
        /// Apply stored settings
        /// </summary>
        /// <returns></returns>
        public bool applyStoredSettings()
        {
            try
            {
                // A missing or malformed file is caught below and gives false.
                foreach (XElement element in XElement.Load(Properties.MigrationSettingsFile).Elements())
                {
                    string name = element.Name.LocalName;
                    // Lists are rebuilt from Value children, and a child without Identifier makes
                    // the int cast throw. Every other element comes back as its text, whatever
                    // type was stored.
                    if (DataProperties.TypeOf(name) == typeof(List<DataHolderClass>))
                        DataProperties.Set(name, element.Elements().Select(item => new DataHolderClass { Identifier = (int)item.Attribute("Identifier"), Value = item.Value }).ToList());
                    else
                        DataProperties.Set(name, element.Value);
                }
            }
            catch (Exception e)
            {
                // Properties set before the failing element stay set.
                ProgLogger.WriteCatch(5, e.Source, e.GetType().ToString(), e.Message + e.StackTrace);
                return false;
            }
            // Unset or non-string values are skipped. Each step below returns on the first
            // refusal, leaving earlier writes in place.
            foreach (string name in DataProperties.ClientValueNames)
            {
                string value = DataProperties.Get(name) as string;
                if (value != null && !PutConfigData("Client", name, value))
                    return false;
            }
            if (IsClientAutomaticNumbering() && !PutClientNumbering(DataProperties.Number))
                return false;
            // Refused roles do not fail the apply; their results are discarded.
            MigrateUserRoles();
            // Only Server and ClientAndServer installations get a default server profile.
            if ((DataProperties.NOAH3InstallationType == PublicEnumerators.CurrInstallationType.Server || DataProperties.NOAH3InstallationType == PublicEnumerators.CurrInstallationType.ClientAndServer) && !MakeDefaultServerProfile())
                return false;
            return true;

        }

        /// <summary>
        /// Checks whether the client is automatic numbering client or not
        /// </summary>
        /// <returns>True if client is automatic numbering client.
        /// Flase otherwise</returns>
        private bool IsClientAutomaticNumbering()
        {
            // Only the exact text "1" counts; null is false.
            return DataProperties.ClientNumbering == "1";
        }

        /// <summary>
        /// Apply stored database settings
        /// </summary>
        /// <returns></returns>
        public bool applyStoredDatabaseSettings()
        {
            // Each value must be a string or null, as another type makes the cast throw.
            foreach (string name in DataProperties.BackupValueNames)
            {
                if (!PutBusinessSystemData(name, InstanceID, 0, (string)DataProperties.Get(name)))
                    return false;
            }
            int day, time, timeSpan;
            // All three scheduler values must parse as integers, else NextBackup is not written,
            // though the backup values above are by then. "s" gives the sortable form
            // yyyy-MM-ddTHH:mm:ss without an offset.
            if (!int.TryParse(DataProperties.SchedulerDay, out day) || !int.TryParse(DataProperties.SchedulerTime, out time) || !int.TryParse(DataProperties.SchedulerTimeInterval, out timeSpan)
                || !PutBusinessSystemData("NextBackup", InstanceID, 0, calculateScheduleTime(day, time, timeSpan).ToString("s")))
                return false;
            return true;
        }

        /// <summary>
        /// Migrate user roles
        /// </summary>
        public void MigrateUserRoles()
        {
            // Levels 0, 1 and 2; the results are ignored.
            PutUserRoles(0, DataProperties.AdminRights);
            PutUserRoles(1, DataProperties.User1Rights);
            PutUserRoles(2, DataProperties.User2Rights);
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
            // Counts rows table by table until one is found; a database with no tables gives
            // false.
            if (!DatabaseReader.GetTables(to).Any(table => DatabaseReader.CountRows(to, table) > 0))
                return false;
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
            Directory.CreateDirectory(path);
            // Module tables are left to MigrateModules.
            List<string> tables = DatabaseReader.GetTables(from).Except(ModuleTables).ToList();
            // Leading tables with equal row counts are skipped and all from the first difference
            // on are copied, e.g. A (10 of 10 rows), B (4 of 7), C (0 of 5) copies B and C.
            if (HasDestinationAlreadyData(to))
            {
                // go on from the first table that the interrupted run did not finish
                tables = tables.SkipWhile(table => DatabaseReader.CountRows(to, table) == DatabaseReader.CountRows(from, table)).ToList();
            }
            return CopyTables(from, to, tables);
        }

        /// <summary>
        /// Run the copier on a thread, its progress relayed and its failures handed to DatabaseCommandHandler
        /// </summary>
        private bool CopyTables(string from, string to, List<string> tables)
        {
            // A new copier per call so no progress handler is added twice; Stop is seeded so a
            // break already requested stops at the first row.
            copier = new DatabaseCopier { CommandHandler = DatabaseCommandHandler, Stop = BreakMigration };
            copier.Progress += DatabaseMigrationProgressEvent;
            bool done = false;
            // The caller blocks until the copy ends, while progress and error handling run on the
            // copy thread. Join makes done visible here.
            Thread thread = new Thread(() => done = copier.CopyTables(from, to, tables));
            thread.Start();
            thread.Join();
            return done;
        }

        private void DatabaseMigrationProgressEvent(int totalpct, string currenttable, int tablepct)
        {
            // Handlers run on the copy thread and may set BreakMigration, which is read right
            // after they return.
            ProgressEvent?.Invoke(this, new ProgressEventArgs { totalpct = totalpct, currenttable = currenttable, tablepct = tablepct });
            copier.Stop = BreakMigration;
        }

        /// <summary>
        /// Paste the selected file into migration location in program files
        /// </summary>
        /// <param name="filePath">Selected path</param>
        /// <returns>Success of copy</returns>
        public bool MigrateExternal(string filePath, string to)
        {
            // A missing source gives false; a file of the same name in the target folder is
            // overwritten.
            if (!File.Exists(filePath))
                return false;
            Directory.CreateDirectory(to);
            File.Copy(filePath, Path.Combine(to, Path.GetFileName(filePath)), true);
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
            // Written before the path check, so also when false is returned; 1 if any sqlservr
            // process runs. CreateSubKey under LocalMachine needs write rights there.
            using (RegistryKey noah4 = Registry.LocalMachine.CreateSubKey(Noah4RegKey))
            {
                noah4.SetValue("SQLEXPRESSPRESENT", Process.GetProcessesByName("sqlservr").Length > 0 ? 1 : 0);
            }
            using (RegistryKey noah3 = Registry.LocalMachine.OpenSubKey(CheckForNoah3.Noah3RegKey))
            {
                // True only when the Noah 3 key exists, its AccessDatabasepath equals path
                // ignoring case, and the file exists.
                if (noah3 == null || !string.Equals(noah3.GetValue("AccessDatabasepath") as string, path, StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
                    return false;
            }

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
            // The last entry whose path, else same-index name, contains lastUsed ignoring case
            // wins, e.g. paths \\srv\a and \\srv\b with lastUsed srv give \\srv\b. Without a match
            // or list, lastUsed comes back unchanged. names needs an entry wherever a path does
            // not match.
            if (paths != null)
            {
                int index = -1;
                for (int i = 0; i < paths.Count; i++)
                {
                    if (GetMatch(paths[i].Value, lastUsed) >= 0)
                    {
                        index = i;
                    }
                    else
                    {
                        if (GetMatch(names[i].Value, lastUsed) >= 0)
                            index = i;
                    }
                }

                if (index >= 0)
                {
                    lastUsed = paths[index].Value;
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
            // Every value, in order; a null list throws.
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
            // Access databases use their stored path, others the server path matched by the last
            // used profile.
            if (DataProperties.NOAH3DatabaseType == PublicEnumerators.CurrDatabaseType.Access)
                return DataProperties.AccessDatabasepath;

            return GetLastUsedDatabasePath(DataProperties.PathServerValues, DataProperties.Profiles, DataProperties.LastUsedProfile);
        }

        /// <summary>
        /// Get index of word in string
        /// </summary>
        /// <param name="input"></param>
        /// <param name="matchPattern"></param>
        /// <returns>index</returns>
        public int GetMatch(string input, string matchPattern)
        {
            // -1 when absent; a null input or pattern throws.
            return input.IndexOf(matchPattern, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Calculate schedule time
        /// </summary>        
        /// <param name="day">Day of times execute</param>
        /// <param name="time">Time to execute</param>
        /// <param name="timeSpan">Repeat time</param>
        public DateTime calculateScheduleTime(int day, int time, int timeSpan)
        {
            // day is a DayOfWeek number (0 is Sunday) and time whole hours after midnight, e.g. on
            // a Wednesday day 1 gives the Monday 5 days on. If that moment has passed, timeSpan
            // days are added once, so 0 leaves it in the past.
            DateTime next = GetNextDateForDay(DateTime.Today, (DayOfWeek)day).AddHours(time);
            if (next <= DateTime.Now)
                next = next.AddDays(timeSpan);
            return next;
        }



        /// <summary>
        /// Get DateTime of current day
        /// </summary>
        /// <param name="startDate">Current Date</param>
        /// <param name="desiredDay">Current weekday</param>
        /// <returns></returns>
        public static DateTime GetNextDateForDay(DateTime startDate, DayOfWeek desiredDay)
        {

            return startDate.AddDays(DaysToAdd(startDate.DayOfWeek, desiredDay));
        }

        /// <summary>
        /// Get desired days to row
        /// </summary>
        /// <param name="current">Current weekday</param>
        /// <param name="desired">Desired weekday</param>
        /// <returns></returns>
        public static Int32 DaysToAdd(DayOfWeek current, DayOfWeek desired)
        {
            // Adding 7 keeps the operand non-negative so the result is 0 to 6, e.g. Friday (5) to
            // Tuesday (2) gives (2 - 5 + 7) % 7 = 4; the same day gives 0.
            return ((int)desired - (int)current + 7) % 7;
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
            if (!NCConnect.PutConfigData(scope, property, value))
                return false;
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
            if (!bsSettings.PutBusinessSystemData(dataType, key1, key2, data))
                return false;
            return true;
        }

        /// <summary>
        /// Sets the client numbering
        /// </summary>
        /// <param name="NumberingValue">Data to set</param>
        public bool PutClientNumbering(string NumberingValue)
        {
            // Kept under this client instance with sub key 0.
            if (!PutBusinessSystemData("ClientNumbering", InstanceID, 0, NumberingValue))
                return false;
            return true;
        }

        /// <summary>
        /// Sets the user rights
        /// </summary>
        /// <param name="rights">User rights to set</param>
        public bool PutUserRoles(int level, UserRights rights)
        {
            if (!_businessAPI.PutUserRoles(InstanceID, level, rights))
                return false;
            return true;
        }

        /// <summary>
        /// Gets server name from old database path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string getServerName(string path)
        {
            // E.g. for \\srv\share\db the third backslash is at 5, so Substring(2, 3) gives srv;
            // \\srv alone gives srv; any other path gives the empty string.
            if (!path.StartsWith(@"\\"))
                return "";
            int end = GetNthIndex(path, '\\', 3);

            return end < 0 ? path.Substring(2) : path.Substring(2, end - 2);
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
            // n counts matches from 1; n below 1 never matches and gives -1.
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == t && --n == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Convert string to byte array
        /// </summary>
        /// <param name="strXmlData"></param>
        /// <returns></returns>
        public static Byte[] ConvertToByeArray(string strXmlData)
        {
            // GetBytes adds no byte order mark.
            return Encoding.UTF8.GetBytes(strXmlData);
        }

        /// <summary>
        /// Start NOAH Service 3 or higher
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            // Failures, including a service already running or a timeout, are only logged, so the
            // caller cannot tell.
            try
            {
                ServiceController service = new ServiceController(serviceName);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
            catch (Exception e)
            {
                ProgLogger.WriteCatch(5, e.Source, e.GetType().ToString(), e.Message);
            }
        }

        /// <summary>
        /// Stops NOAH Service 3 or higher
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
            catch (Exception e)
            {
                ProgLogger.WriteCatch(5, e.Source, e.GetType().ToString(), e.Message);
            }
        }

        /// <summary>
        /// Restarts NOAH service 3 or higher
        /// </summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            // The start is tried even if the stop failed; together they can wait up to twice the
            // timeout.
            StopService(serviceName, timeoutMilliseconds);
            StartService(serviceName, timeoutMilliseconds);
        }

        /// <summary>
        /// Migrate SQL Server project to default profile
        /// </summary>
        /// <returns></returns>
        public bool MakeDefaultServerProfile()
        {
            // A ServerPath not starting with \\ stores an empty server name.
            if (!PutConfigData("ServerProfile", "Default", getServerName(DataProperties.ServerPath)))
                return false;
            return true;
        }
        public static void SetMigrationWizardToTrue()
        {
            using (RegistryKey noah4 = Registry.LocalMachine.CreateSubKey(Noah4RegKey))
            {
                // Stored as the string "True", not as a number.
                noah4.SetValue("MigrationWizard", "True");
            }
        }

    }
}
