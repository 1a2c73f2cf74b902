using NoahSystemCS_SharedLib;
using NoahLegacyDatabaseReader;
using Microsoft.Win32;
using System;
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


        public static string GetNoah3VersionFromRegistry()
        {
            

            return null;
        }
        #endregion
        #region Version Number


        string versionNumber, major, minor, revision, patchLvl;


        #endregion

        #region Installationtype
        bool clientExists, serverExists;


        #endregion
        #region Gather Settings from Noah3 and Transfer to Noah4




        public bool gaterSettings()
        {

            try
            {

               

                return true;
            }
            catch (Exception e)
            {
                ProgLogger.WriteCatch(5,e.Source, e.GetType().ToString(), e.Message + e.InnerException + e.StackTrace);
                return false;
            }

        }



        #endregion


    }
}
