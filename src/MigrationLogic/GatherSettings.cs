/*
 * Reads the Noah 3 settings from its key under HKEY_LOCAL_MACHINE into DataProperties.
 * gaterSettings first confirms Noah 3 is present and splits its semicolon-separated version. It
 * then walks the NoahValueNames and SettingNames lists, reading plain values directly and list
 * values from numbered subkeys. Finally it derives the installation type from the Client and
 * Server subkeys and the database type from the stored paths. Any exception is logged and turns
 * into false, but the values already written to DataProperties stay in place.
 */
using NoahSystemCS_SharedLib;
using NoahLegacyDatabaseReader;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Diagnostics;



namespace MigrationLogic
{
    public class GatherSettings
    {
        #region DatabaseType

        PublicEnumerators.CurrDatabaseType currDB;
        PublicEnumerators.CurrInstallationType currInst;


        /// <summary>
        /// Returns null when the key is missing, and also when the Version value is absent or not
        /// stored as a string, because of the as cast.
        /// </summary>
        public static string GetNoah3VersionFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CheckForNoah3.Noah3RegKey))
            {
                if (key != null)
                    return key.GetValue("Version") as string;
            }

            return null;
        }
        #endregion
        #region Version Number


        /// <summary>
        /// These hold the four parts of the version text that gaterSettings splits.
        /// </summary>
        string versionNumber, major, minor, revision, patchLvl;


        #endregion

        #region Installationtype
        bool clientExists, serverExists;


        #endregion
        #region Gather Settings from Noah3 and Transfer to Noah4




        /// <summary>
        /// Returns true only after every value has been read and both types have been derived.
        /// </summary>
        public bool gaterSettings()
        {

            try
            {
                if (!CheckForNoah3.checkForNoah3())
                    throw new InvalidOperationException("No Noah 3 installation found");
                versionNumber = CheckForNoah3.Noah3Version();
                string[] parts = versionNumber.Split(';');
                major = parts[0];
                minor = parts[1];
                revision = parts[2];
                patchLvl = parts[3];

                // If the key cannot be opened, key is null and the first GetValue throws, so the
                // method returns false.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CheckForNoah3.Noah3RegKey))
                {
                    // every value from the registry value of its name, a list from the numbered values of its key
                    foreach (string name in DataProperties.NoahValueNames.Concat(DataProperties.SettingNames))
                    {
                        // Plain values go to Set raw, whatever their registry type, and Set
                        // converts them to text or to an enumeration.
                        if (DataProperties.TypeOf(name) != typeof(List<DataHolderClass>))
                        {
                            DataProperties.Set(name, key.GetValue(name));
                            continue;
                        }
                        using (RegistryKey list = key.OpenSubKey(name))
                        {
                            // Example: a subkey with values "2"="B" and "1"="A" gives the list
                            // [1:A, 2:B]. A value name that is not an integer throws
                            // FormatException, and a missing subkey stores null.
                            DataProperties.Set(name, list == null ? null : list.GetValueNames().Select(number => new DataHolderClass { Identifier = int.Parse(number), Value = list.GetValue(number).ToString() }).OrderBy(item => item.Identifier).ToList());
                        }
                    }
                    // Both subkey checks ignore case, so "client" or "CLIENT" also count.
                    clientExists = key.GetSubKeyNames().Contains("Client", StringComparer.OrdinalIgnoreCase);
                    serverExists = key.GetSubKeyNames().Contains("Server", StringComparer.OrdinalIgnoreCase);
                }
                DataProperties.Noahversion = major + "." + minor + "." + revision + "." + patchLvl;

                // Both subkeys give ClientAndServer, one gives that kind, and neither gives
                // NonNetwork; Unknown is never chosen here.
                currInst = clientExists && serverExists ? PublicEnumerators.CurrInstallationType.ClientAndServer
                    : clientExists ? PublicEnumerators.CurrInstallationType.Client
                    : serverExists ? PublicEnumerators.CurrInstallationType.Server : PublicEnumerators.CurrInstallationType.NonNetwork;
                DataProperties.NOAH3InstallationType = currInst;
                DataProperties.InstallationType = currInst.ToString();

                // An Access path wins even when a server path is also set. With neither path, the
                // type is Unknown.
                currDB = !string.IsNullOrEmpty(DataProperties.AccessDatabasepath) ? PublicEnumerators.CurrDatabaseType.Access
                    : !string.IsNullOrEmpty(DataProperties.ServerPath) ? PublicEnumerators.CurrDatabaseType.SQL : PublicEnumerators.CurrDatabaseType.Unknown;
                DataProperties.NOAH3DatabaseType = currDB;
                DataProperties.DatabaseType = currDB.ToString();

                return true;
            }
            catch (Exception e)
            {
                // The message, the inner exception and the stack trace are joined into one text
                // for the log.
                ProgLogger.WriteCatch(5,e.Source, e.GetType().ToString(), e.Message + e.InnerException + e.StackTrace);
                return false;
            }

        }



        #endregion


    }
}
