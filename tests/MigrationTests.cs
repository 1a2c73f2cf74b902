/*
 * xUnit tests that run MigrationLogic against the stub Noah libraries, a Mono registry and SQLite
 * files under one temp root. The static constructor points the registry into that root and sends
 * all log4net output to an in-memory appender that tests search. Before each test, the constructor
 * removes the Privevex registry subtree, nulls every DataProperties value and deletes the stored
 * settings file. It also clears the log, so no test sees another's state. Helpers write a full
 * Noah 3 registry key and a small three-table Noah 3 database that tests change one entry at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessSystemExternalControlsLibrary.Implementation;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using MigrationLogic;
using Mono.Data.Sqlite;
using NoahLegacyDatabaseReader;
using NoahSystemCS_SharedLib;
using Privevex.Noah.BusinessAPI;
using Xunit;

// One class: the tests share the static DataProperties and the registry, so they run one after another.
public class MigrationTests
{
    /// <summary>
    /// Shared by every test: it holds the registry and, one folder per test, the databases.
    /// </summary>
    private static readonly string root = Path.Combine(Path.GetTempPath(), "migrationlogic-tests");
    /// <summary>
    /// Collects every logged event for the whole run, which is why the constructor clears it; two
    /// tests match on rendered message text.
    /// </summary>
    private static readonly MemoryAppender logged = new MemoryAppender();
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh Guid folder.
    /// </summary>
    private readonly string dir = Path.Combine(root, Guid.NewGuid().ToString());

    static MigrationTests()
    {
        // Set before any test touches Registry, so the registry the tests use is a folder under
        // the temp root.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
        // Attaches the memory appender to the root logger, so ProgLogger's log4net logger also
        // writes into it.
        BasicConfigurator.Configure(logged);
    }

    public MigrationTests()
    {
        // With false, a missing subtree is not an error, so this also works before the first test
        // has written anything.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Privevex", false);
        ResetDataProperties();
        // Lets tests assert whether a run wrote the settings file, as the silent migration test
        // does.
        File.Delete(Properties.MigrationSettingsFile);
        Directory.CreateDirectory(dir);
        logged.Clear();
    }

    private static void ResetDataProperties()
    {
        // Nulling by the listed names covers every value the code under test reads from or writes
        // into the static properties.
        foreach (string name in DataProperties.NoahValueNames.Concat(DataProperties.SettingNames))
            DataProperties.Set(name, null);
    }

    /// <summary>
    /// Writes defaults first and then the one optional value, so a caller can spoil a default (an
    /// old Version, a text AdminRights) or add an entry such as AccessDatabasepath.
    /// </summary>
    private static void WriteNoah3(string name = null, object value = null)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CheckForNoah3.Noah3RegKey))
        {
            key.SetValue("Version", "3;0;20;24");
            key.SetValue("UserName", "Anna");
            key.SetValue("ClientNumbering", "1");
            // Stored as a number, yet gathering gives the text "1042".
            key.SetValue("Number", 1042);
            key.SetValue("AdminRights", 7);
            key.SetValue("ServerPath", @"\\NOAHSRV\share\noah");
            key.SetValue("LastUsedProfile", "Clinic");
            foreach (string backup in DataProperties.BackupValueNames)
                key.SetValue(backup, backup == "BackupLocation" ? "/backup" : "1");
            // With both Client and Server subkeys present, gathering reports ClientAndServer.
            key.CreateSubKey("Client").Close();
            key.CreateSubKey("Server").Close();
            // Profile keys pair with PathServerValues keys: "1" is Office on OLDSRV, "2" is Clinic
            // on NOAHSRV, which matches ServerPath and LastUsedProfile.
            using (RegistryKey profiles = key.CreateSubKey("Profiles"))
            {
                profiles.SetValue("1", "Office");
                profiles.SetValue("2", "Clinic");
            }
            using (RegistryKey paths = key.CreateSubKey("PathServerValues"))
            {
                paths.SetValue("1", @"\\OLDSRV\share\noah");
                paths.SetValue("2", @"\\NOAHSRV\share\noah");
            }
            if (name != null)
                key.SetValue(name, value);
        }
    }

    // A Noah 3 database of three tables, Actions a module table
    private string WriteNoah3Database()
    {
        string database = Path.Combine(dir, "noah3.db");
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
        {
            connection.Open();
            // Tables are made in this order, so GetTables lists Patients, Actions, Sessions; the
            // row counts are 3, 1 and 2.
            new SqliteCommand("CREATE TABLE Patients (Name TEXT); CREATE TABLE Actions (Kind TEXT); CREATE TABLE Sessions (Patient TEXT);"
                + "INSERT INTO Patients VALUES ('Ann'), ('Bo'), ('Cy'); INSERT INTO Actions VALUES ('fit'); INSERT INTO Sessions VALUES ('Ann'), ('Cy');", connection).ExecuteNonQuery();
        }
        return database;
    }

    [Fact]
    public void CheckForNoah3_FindsOnlyANoah3Version()
    {
        // With no Noah 3 key, the version reads as all zeros.
        Assert.False(CheckForNoah3.checkForNoah3());
        Assert.Equal("0;0;0;0", CheckForNoah3.Noah3Version());
        WriteNoah3();
        Assert.True(CheckForNoah3.checkForNoah3());
        Assert.Equal("3;0;20;24", CheckForNoah3.Noah3Version());
        // A major version other than 3, a non-number, too few parts, empty and null are all
        // refused.
        foreach (string bad in new[] { "4;0;1;0", "3;0;x;1", "3;0;20", "", null })
            Assert.False(CheckForNoah3.CheckForValidNoahVersion(bad));
        WriteNoah3("Version", "2;1;0;0");
        Assert.False(CheckForNoah3.checkForNoah3());
    }

    [Fact]
    public void GaterSettings_FillsDataPropertiesFromTheNoah3Key()
    {
        // Gathering fails while the key is missing.
        Assert.False(new GatherSettings().gaterSettings());
        WriteNoah3();
        Assert.True(new GatherSettings().gaterSettings());
        // Gathering turns the registry's semicolons into dots.
        Assert.Equal("3.0.20.24", DataProperties.Noahversion);
        Assert.Equal("Anna", DataProperties.UserName);
        Assert.Equal("1042", DataProperties.Number);
        Assert.Equal((UserRights)7, DataProperties.AdminRights);
        Assert.Equal(PublicEnumerators.CurrInstallationType.ClientAndServer, DataProperties.NOAH3InstallationType);
        Assert.Equal("SQL", DataProperties.DatabaseType);
        Assert.Equal(new[] { "Office", "Clinic" }, DataProperties.Profiles.Select(profile => profile.Value));
        // A text AdminRights makes the whole gather fail.
        WriteNoah3("AdminRights", "everything");
        Assert.False(new GatherSettings().gaterSettings());
    }

    [Fact]
    public void StoredSettings_AreAppliedToNoah4()
    {
        WriteNoah3();
        Assert.True(new GatherSettings().gaterSettings());
        BusinessAPI api = new BusinessAPI();
        ApplySettings apply = new ApplySettings(api);
        // Settings go through the file: stored, then wiped from memory, then read back by the two
        // apply calls.
        apply.StoreSettings(Properties.MigrationSettingsFile);
        apply.StoreInfoSettings(Properties.MigrationSettingsFile);
        ResetDataProperties();
        Assert.True(apply.applyStoredSettings());
        Assert.True(apply.applyStoredDatabaseSettings());
        Assert.Equal("Anna", api.GetNoahClient().GetConnection().GetConfigData("Client", "UserName"));
        Assert.Equal("NOAHSRV", api.GetNoahClient().GetConnection().GetConfigData("ServerProfile", "Default"));
        // Key 0 is the administrator level in the stub's PutUserRoles.
        Assert.Equal((UserRights)7, api.UserRoles[0]);
        // The stub keeps business data static across instances, so this new object reads what
        // apply wrote, keyed by the API's instance ID.
        BusinessSystemSettings business = new BusinessSystemSettings();
        int id = api.GetClientInstanceID();
        Assert.Equal("1042", business.GetBusinessSystemData("ClientNumbering", id, 0));
        Assert.Equal("/backup", business.GetBusinessSystemData("BackupLocation", id, 0));
        // The expected value comes from the same schedule calculation, formatted as a sortable
        // date-time.
        Assert.Equal(apply.calculateScheduleTime(1, 1, 1).ToString("s"), business.GetBusinessSystemData("NextBackup", id, 0));
        Assert.Equal(2, DataProperties.PathServerValues.Count);
        ApplySettings.SetMigrationWizardToTrue();
        Assert.Equal("True", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Privevex\Noah4").GetValue("MigrationWizard"));
        // The bytes are the UTF-8 form of the string: 60 for '<', 195 and 164 for 'ä', and 62 for
        // '>'.
        Assert.Equal(new byte[] { 60, 195, 164, 62 }, ApplySettings.ConvertToByeArray("<ä>"));
    }

    [Fact]
    public void Apply_IsFalseWithoutSettingsOrOnARefusal()
    {
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        // The constructor deleted the settings file, so there is nothing to apply.
        Assert.False(apply.applyStoredSettings());
        Assert.False(apply.applyStoredDatabaseSettings());
        // An empty scope is refused by the stub connection.
        Assert.False(apply.PutConfigData("", "UserName", "Anna"));
    }

    [Fact]
    public void ScheduleDates_GoOnAcrossTheWeeksEnd()
    {
        // Days are counted forward and wrap the week end: Saturday to Monday is 2, Monday to
        // Saturday is 5, and the same day is 0.
        Assert.Equal(2, ApplySettings.DaysToAdd(DayOfWeek.Saturday, DayOfWeek.Monday));
        Assert.Equal(5, ApplySettings.DaysToAdd(DayOfWeek.Monday, DayOfWeek.Saturday));
        Assert.Equal(0, ApplySettings.DaysToAdd(DayOfWeek.Friday, DayOfWeek.Friday));
        // The start date is a Saturday, so the next Monday is two days on.
        Assert.Equal(new DateTime(2026, 12, 14), ApplySettings.GetNextDateForDay(new DateTime(2026, 12, 12), DayOfWeek.Monday));
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        // Tomorrow's weekday at hour 10 gives tomorrow at 10:00.
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(10), apply.calculateScheduleTime((int)DateTime.Today.AddDays(1).DayOfWeek, 10, 7));
        // Today's weekday at hour 0 with 14 gives today plus 14 days.
        Assert.Equal(DateTime.Today.AddDays(14), apply.calculateScheduleTime((int)DateTime.Today.DayOfWeek, 0, 14));
    }

    [Fact]
    public void MigrateDB_CopiesAllButTheModuleTables_ThenMigrateModulesCopiesThem()
    {
        BusinessAPI api = new BusinessAPI();
        ApplySettings apply = new ApplySettings(api);
        List<string> seen = new List<string>();
        apply.ProgressEvent += (sender, e) => seen.Add(e.currenttable + " " + e.tablepct + " " + e.totalpct);
        DataProperties.AccessDatabasepath = WriteNoah3Database();
        DataProperties.NOAH3DatabaseType = PublicEnumerators.CurrDatabaseType.Access;
        DataProperties.TargetDB = Path.Combine(dir, "noah4", "noah4.db");
        apply.checkTargetDB();
        // Before any copy the flag reads "0"; after MigrateDB the same check gives "1".
        Assert.Equal("0", api.GetNoahClient().GetConnection().GetConfigData("Database", "TableProcessingDone"));
        Assert.True(apply.MigrateDB(apply.getPathToMigrateDB(), DataProperties.TargetDB, Path.Combine(dir, "noah4")));
        // Only reports with a table percentage of 100 contain " 100 ". The module table Actions is
        // skipped, so with two tables the stub gives totals of 100·1/2 = 50, then 100·2/2 = 100.
        Assert.Equal(new[] { "Patients 100 50", "Sessions 100 100" }, seen.Where(report => report.Contains(" 100 ")));
        Assert.Equal(new[] { "Patients", "Sessions" }, DatabaseReader.GetTables(DataProperties.TargetDB));
        Assert.Equal(2, DatabaseReader.CountRows(DataProperties.TargetDB, "Sessions"));
        apply.checkTargetDB();
        Assert.Equal("1", api.GetNoahClient().GetConnection().GetConfigData("Database", "TableProcessingDone"));
        // The module pass copies Actions, the table MigrateDB left out.
        Assert.True(apply.MigrateModules());
        Assert.Equal(1, DatabaseReader.CountRows(DataProperties.TargetDB, "Actions"));
    }

    [Fact]
    public void MigrateDB_StoppedByBreakMigration_GoesOnFromTheUnfinishedTable()
    {
        string from = WriteNoah3Database(), to = Path.Combine(dir, "noah4.db");
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        bool stop = true;
        List<string> seen = new List<string>();
        // A progress report for Sessions comes before the stub copies any row. Stopping there
        // rolls back that table's transaction, so Sessions has no rows while Patients, already
        // committed, keeps all 3.
        apply.ProgressEvent += (sender, e) => apply.BreakMigration = stop && e.currenttable == "Sessions";
        Assert.False(apply.MigrateDB(from, to, dir));
        Assert.Equal(3, DatabaseReader.CountRows(to, "Patients"));
        Assert.Equal(0, DatabaseReader.CountRows(to, "Sessions"));
        stop = false;
        // The first handler stays attached but now always sets BreakMigration to false.
        apply.ProgressEvent += (sender, e) => seen.Add(e.currenttable);
        Assert.True(apply.MigrateDB(from, to, dir));
        // The second run never reports Patients, so it resumes at the unfinished table rather than
        // copying again.
        Assert.DoesNotContain("Patients", seen);
        Assert.Equal(3, DatabaseReader.CountRows(to, "Patients"));
        Assert.Equal(2, DatabaseReader.CountRows(to, "Sessions"));
    }

    [Fact]
    public void DetectLocal_IsTrueForTheRegisteredDatabaseOnly()
    {
        string database = WriteNoah3Database();
        WriteNoah3("AccessDatabasepath", database);
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        // Only the path stored as AccessDatabasepath counts as local.
        Assert.True(apply.DetectLocal(database));
        Assert.False(apply.DetectLocal(Path.Combine(dir, "other.db")));
        // Detection also writes SQLEXPRESSPRESENT as the number 0 under the Noah4 key.
        Assert.Equal(0, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Privevex\Noah4").GetValue("SQLEXPRESSPRESENT"));
    }

    [Fact]
    public void DatabasePaths_NameTheirEntries()
    {
        WriteNoah3();
        Assert.True(new GatherSettings().gaterSettings());
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        Assert.Equal(@"\\NOAHSRV\share\noah", apply.getPathToMigrateDB());
        // A value that is already a path comes back as given, while a profile name is looked up
        // through its key in PathServerValues.
        Assert.Equal(@"\\NOAHSRV\share\noah", apply.GetLastUsedDatabasePath(DataProperties.PathServerValues, DataProperties.Profiles, @"\\NOAHSRV\share\noah"));
        Assert.Equal(@"\\OLDSRV\share\noah", apply.GetLastUsedDatabasePath(DataProperties.PathServerValues, DataProperties.Profiles, "Office"));
        Assert.Equal(new[] { "Office", "Clinic" }, apply.localProfiles(DataProperties.Profiles));
        // The server name is the text between the leading backslashes and the next backslash, or
        // the end. A drive path gives an empty string.
        Assert.Equal("NOAHSRV", apply.getServerName(@"\\NOAHSRV\share\noah"));
        Assert.Equal("NOAHSRV", apply.getServerName(@"\\NOAHSRV"));
        Assert.Equal("", apply.getServerName(@"C:\Noah\noah.mdb"));
        // The path has only two backslashes, so asking for the third gives -1.
        Assert.Equal(-1, apply.GetNthIndex(@"\\NOAHSRV", '\\', 3));
    }

    [Fact]
    public void MigrateExternal_CopiesTheFileIntoTheFolder()
    {
        string database = WriteNoah3Database();
        ApplySettings apply = new ApplySettings(new BusinessAPI());
        Assert.True(apply.MigrateExternal(database, Path.Combine(dir, "external")));
        // Copying into a folder that already holds the file still succeeds.
        Assert.True(apply.MigrateExternal(database, Path.Combine(dir, "external")));
        Assert.True(File.Exists(Path.Combine(dir, "external", "noah3.db")));
        // A missing source file gives false.
        Assert.False(apply.MigrateExternal(Path.Combine(dir, "missing.db"), Path.Combine(dir, "external")));
    }

    [Fact]
    public void Services_ReturnWithTheFailureLogged()
    {
        ApplySettings.RestartService("NoahService", 100);
        // The call returns without throwing, and two of the logged failures name
        // NotImplementedException.
        Assert.Equal(2, logged.GetEvents().Count(e => e.RenderedMessage.Contains("NotImplementedException")));
    }

    [Fact]
    public void SilentMigration_GathersAppliesAndMigrates_OrStopsWithoutNoah3()
    {
        DataProperties.SilentGather = true;
        // Every part is on, but there is no Noah 3 key yet, so the run must stop at detection and
        // write no settings file.
        CommandLineProperties.Settings = CommandLineProperties.Database = CommandLineProperties.Modules = CommandLineProperties.ExternalMigration = true;
        SilentScripts.SilentMigration();
        Assert.Contains(logged.GetEvents(), e => e.RenderedMessage == "Detect Noah 3: failed, the silent migration stops");
        Assert.False(File.Exists(Properties.MigrationSettingsFile));
        WriteNoah3("AccessDatabasepath", WriteNoah3Database());
        DataProperties.SilentApply = true;
        DataProperties.TargetDB = Path.Combine(dir, "noah4", "noah4.db");
        SilentScripts.SilentMigration();
        Assert.Contains(logged.GetEvents(), e => e.RenderedMessage == "Silent migration done");
        Assert.True(File.Exists(Properties.MigrationSettingsFile));
        // The module table is copied last, after the two ordinary tables.
        Assert.Equal(new[] { "Patients", "Sessions", "Actions" }, DatabaseReader.GetTables(DataProperties.TargetDB));
    }
}
