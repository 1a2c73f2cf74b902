/*
 * Holds every value the migration moves as process-wide static members, in four groups: the Noah 3
 * installation and database, client login and rights, backup scheduling, and region and language.
 * The name arrays list the members of each group by name. TypeOf, Get and Set look a member up by
 * that name through reflection, so callers such as GatherSettings can fill a whole group in one
 * loop. Set turns a raw value into the member's text or enumeration type before storing it. All
 * state is static, so gathering and applying share the same values within one process.
 */
using NoahSystemCS_SharedLib;
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace MigrationLogic
{
    /// <summary>
    /// Every member is static, so there is never more than one set of settings; anything one step
    /// writes is what every later step reads.
    /// </summary>
    public class DataProperties
    {
        #region SilentValues
        /// <summary>
        /// The silent flags choose which phases SilentScripts.SilentMigration runs; when both are
        /// false it does nothing.
        /// </summary>
        private static bool silentgather;
        private static bool silentapply;
        public static bool SilentGather { get { return silentgather; } set { silentgather = value; } }
        public static bool SilentApply { get { return silentapply; } set { silentapply = value; } }

        #endregion
        #region NoahValues
        /// <summary>
        /// GatherSettings sets this to the name of the NOAH3InstallationType value, so the two
        /// always describe the same detection.
        /// </summary>
        private static string installationtype;
        public static string InstallationType { get { return installationtype; } set { installationtype = value; } }

        /// <summary>
        /// These two are public fields, not properties, which is why TypeOf, Get and Set handle
        /// FieldInfo as well as PropertyInfo.
        /// </summary>
        public static PublicEnumerators.CurrDatabaseType NOAH3DatabaseType;
        public static PublicEnumerators.CurrInstallationType NOAH3InstallationType;

        /// <summary>
        /// GatherSettings overwrites this after its loop with the four version parts joined by
        /// dots.
        /// </summary>
        private static string noahversion;
        public static string Noahversion { get { return noahversion; } set { noahversion = value; } }

        private static string database;
        public static string DatabaseType { get { return database; } set { database = value; } }

        private static string tcpport;
        public static string TcpPort { get { return tcpport; } set { tcpport = value; } }

        /// <summary>
        /// The backing field for AccessDatabasepath is acesspath. GatherSettings picks the Access
        /// database type when AccessDatabasepath is non-empty, and only otherwise checks
        /// ServerPath.
        /// </summary>
        private static string serverpath, acesspath;
        public static string ServerPath { get { return serverpath; } set { serverpath = value; } }

        public static string AccessDatabasepath { get { return acesspath; } set { acesspath = value; } }

        private static string hipaa;
        public static string HipaaLogEnabled { get { return hipaa; } set { hipaa = value; } }

        /// <summary>
        /// This is filled from the numbered values of a registry subkey, sorted by Identifier; it
        /// is null when that subkey does not exist.
        /// </summary>
        private static System.Collections.Generic.List<DataHolderClass> pathserver;
        public static System.Collections.Generic.List<DataHolderClass> PathServerValues { get { return pathserver; } set { pathserver = value; } }

        private static System.Collections.Generic.List<DataHolderClass> profiles;
        public static System.Collections.Generic.List<DataHolderClass> Profiles { get { return profiles; } set { profiles = value; } }
        #endregion
        #region NOAHClientValues
        /// <summary>
        /// Like every string member, this holds whatever registry value was read, turned to text by
        /// Set, or null when the value is absent.
        /// </summary>
        private static string number;
        public static string Number { get { return number; } set { number = value; } }

        private static string username;
        public static string UserName { get { return username; } set { username = value; } }

        private static string lastuseprofile;
        public static string LastUsedProfile { get { return lastuseprofile; } set { lastuseprofile = value; } }

        private static string loginsystemenabled;
        public static string LoginSystemEnabled { get { return loginsystemenabled; } set { loginsystemenabled = value; } }

        private static string lockaccountafterbadattempts;
        public static string LockAccountAfterBadAtempts { get { return lockaccountafterbadattempts; } set { lockaccountafterbadattempts = value; } }

        private static string passwordneverexpires;
        public static string PasswordNeverExpires { get { return passwordneverexpires; } set { passwordneverexpires = value; } }

        private static string passwordexpiresafter;
        public static string PasswordExpiresAfter { get { return passwordexpiresafter; } set { passwordexpiresafter = value; } }

        private static string forcepasswordchange;
        public static string ForcePasswordChange { get { return forcepasswordchange; } set { forcepasswordchange = value; } }

        private static string forcestrongpassword;
        public static string ForceStrongPasswords { get { return forcestrongpassword; } set { forcestrongpassword = value; } }

        private static string usenoahlogin;
        public static string UseNoahLogin { get { return usenoahlogin; } set { usenoahlogin = value; } }

        private static string useactivedirectory;
        public static string UseActiveDirectory { get { return useactivedirectory; } set { useactivedirectory = value; } }

        private static string useopenid;
        public static string UseOpenID { get { return useopenid; } set { useopenid = value; } }

        private static string openidclientid;
        public static string OpenIDClientId { get { return openidclientid; } set { openidclientid = value; } }

        private static string openidresource;
        public static string OpenIDResource { get { return openidresource; } set { openidresource = value; } }

        private static string openidauthority;
        public static string OpenIDAuthority { get { return openidauthority; } set { openidauthority = value; } }

        private static string openidredirect;
        public static string OpenIDRedirectUrl { get { return openidredirect; } set { openidredirect = value; } }

        private static string roleorgroupadmin;
        public static string RoleOrGroupAdministrator { get { return roleorgroupadmin; } set { roleorgroupadmin = value; } }

        private static string roleorgrouplevel1;
        public static string RoleOrGroupLevel1User { get { return roleorgrouplevel1; } set { roleorgrouplevel1 = value; } }

        private static string roleorgrouplevel2;
        public static string RoleOrGroupLevel2User { get { return roleorgrouplevel2; } set { roleorgrouplevel2 = value; } }

        private static string allowcreateuseratlogon;
        public static string AllowCreateUserAtLogon { get { return allowcreateuseratlogon; } set { allowcreateuseratlogon = value; } }

        private static string requireexportpassword;
        public static string RequireExportPassword { get { return requireexportpassword; } set { requireexportpassword = value; } }

        private static string requireexportnote;
        public static string RequireExportNote { get { return requireexportnote; } set { requireexportnote = value; } }

        private static string passwordreminder;
        public static string PasswordReminder { get { return passwordreminder; } set { passwordreminder = value; } }

        private static string clientnumbering;
        public static string ClientNumbering { get { return clientnumbering; } set { clientnumbering = value; } }

        /// <summary>
        /// These are not strings, so Set stores the value without converting it; reflection's
        /// SetValue then needs a UserRights or null, or it throws.
        /// </summary>
        private static UserRights adminrights, user1rights, user2rights;

        public static UserRights AdminRights { get { return adminrights; } set { adminrights = value; } }
        public static UserRights User1Rights { get { return user1rights; } set { user1rights = value; } }
        public static UserRights User2Rights { get { return user2rights; } set { user2rights = value; } }
        #endregion
        #region Backup Values
        /// <summary>
        /// The scheduler values are kept as text exactly as read; nothing here checks their format.
        /// </summary>
        private static string schedulerday, schedulertime, schedulertimeinterval;

        public static string SchedulerDay { get { return schedulerday; } set { schedulerday = value; } }
        public static string SchedulerTime { get { return schedulertime; } set { schedulertime = value; } }
        public static string SchedulerTimeInterval { get { return schedulertimeinterval; } set { schedulertimeinterval = value; } }
        
        private static string automatic,backuploc;

        public static string Automatic { get { return automatic; } set { automatic = value; } }
        public static string BackupLocation { get { return backuploc; } set { backuploc = value; } }

        # endregion
        #region Region and Language
        /// <summary>
        /// Region and Language are part of SettingNames. TargetDB is in no name array, so it is
        /// never gathered; it must be set before SilentMigration, which uses it as the migration
        /// target.
        /// </summary>
        public static string Region { get; set; }
        public static string Language { get; set; }
        public static string TargetDB { get; set; } 
        #endregion

        /// <summary>
        /// Each entry must match a public static member name exactly, case included, because the
        /// lookups take element [0] of GetMember and fail when nothing matches.
        /// </summary>
        public static readonly string[] NoahValueNames = { "InstallationType", "NOAH3DatabaseType", "NOAH3InstallationType", "Noahversion", "DatabaseType", "TcpPort", "ServerPath", "AccessDatabasepath", "HipaaLogEnabled", "PathServerValues", "Profiles" };
        public static readonly string[] ClientValueNames = { "Number", "UserName", "LastUsedProfile", "LoginSystemEnabled", "LockAccountAfterBadAtempts", "PasswordNeverExpires", "PasswordExpiresAfter", "ForcePasswordChange", "ForceStrongPasswords", "UseNoahLogin", "UseActiveDirectory", "UseOpenID", "OpenIDClientId", "OpenIDResource", "OpenIDAuthority", "OpenIDRedirectUrl", "RoleOrGroupAdministrator", "RoleOrGroupLevel1User", "RoleOrGroupLevel2User", "AllowCreateUserAtLogon", "RequireExportPassword", "RequireExportNote", "PasswordReminder", "ClientNumbering", "AdminRights", "User1Rights", "User2Rights" };
        public static readonly string[] BackupValueNames = { "SchedulerDay", "SchedulerTime", "SchedulerTimeInterval", "Automatic", "BackupLocation" };
        /// <summary>
        /// The result holds 27 client names, then 5 backup names, then Region and Language: 34 in
        /// all. Static fields initialize in text order, so this line must stay below the two arrays
        /// it joins, or they would still be null here.
        /// </summary>
        public static readonly string[] SettingNames = ClientValueNames.Concat(BackupValueNames).Concat(new[] { "Region", "Language" }).ToArray();

        /// <summary>
        /// The name must belong to a property or a field: an unknown name makes indexing [0] throw,
        /// and a method name fails the FieldInfo cast.
        /// </summary>
        public static Type TypeOf(string name)
        {
            MemberInfo member = typeof(DataProperties).GetMember(name)[0];
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }

        /// <summary>
        /// The value comes back boxed as object, so enumeration and UserRights members need a cast
        /// by the caller.
        /// </summary>
        public static object Get(string name)
        {
            MemberInfo member = typeof(DataProperties).GetMember(name)[0];
            return member is PropertyInfo ? ((PropertyInfo)member).GetValue(null) : ((FieldInfo)member).GetValue(null);
        }

        /// <summary>
        /// Set the value of that name; a text or number becomes the text or enumeration that the value is
        /// </summary>
        public static void Set(string name, object value)
        {
            // Example: Set("NOAH3DatabaseType", "SQL") or Set("NOAH3DatabaseType", 1) both store
            // CurrDatabaseType.SQL, and Set("TcpPort", 1433) stores the text "1433". Null is
            // passed through unchanged.
            Type type = TypeOf(name);
            // Enum.Parse accepts a member name or a number and throws ArgumentException on any
            // other text, which GatherSettings catches and reports as failure.
            if (value != null && type.IsEnum)
                value = Enum.Parse(type, value.ToString());
            else if (value != null && type == typeof(string))
                value = value.ToString();
            // The member is looked up again rather than reused from TypeOf; either way the first
            // match is used.
            MemberInfo member = typeof(DataProperties).GetMember(name)[0];
            if (member is PropertyInfo)
                ((PropertyInfo)member).SetValue(null, value);
            else
                ((FieldInfo)member).SetValue(null, value);
        }


    }
}
