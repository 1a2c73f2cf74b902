/*
 * Runs the migration without a user interface. The gather phase runs when SilentGather is set, and
 * the apply phase runs when SilentApply is set. Every step goes through Run, which logs the
 * outcome and turns an exception into false. The steps are chained with &&, so the first failure
 * skips every later step. A failed gather also returns before the apply phase starts. In the apply
 * phase, each group of steps runs only when its CommandLineProperties flag is on, and the final
 * "done" line is logged only when every enabled step succeeds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using log4net;
using log4net.Config;
using BusinessSystemExternalControlsLibrary;
using Privevex.Noah.BusinessAPI;


namespace MigrationLogic
{
    public class SilentScripts
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SilentScripts));

        /// <summary>
        /// When SilentGather is off, the apply phase works from whatever the settings file and
        /// DataProperties already hold.
        /// </summary>
        public static void SilentMigration()
        {
            BasicConfigurator.Configure();
            ApplySettings apply = new ApplySettings(new BusinessAPI());
            string file = Properties.MigrationSettingsFile;
            // folder is the directory of TargetDB, which must already be set at this point.
            string folder = Path.GetDirectoryName(DataProperties.TargetDB);
            string migrationFolder = Path.GetDirectoryName(file);
            // Detection comes first, then reading the registry, then writing both the info and the
            // settings to the one file.
            if (DataProperties.SilentGather && !(Run("Detect Noah 3", CheckForNoah3.checkForNoah3)
                && Run("Gather the Noah 3 settings", new GatherSettings().gaterSettings)
                && Run("Store the settings in " + file, () => { apply.StoreInfoSettings(file); apply.StoreSettings(file); return true; })))
                return;

            // A group whose flag is off counts as passed, so only the enabled steps can stop the
            // chain.
            if (DataProperties.SilentApply
                && (!CommandLineProperties.Settings || Run("Apply the settings to Noah 4", apply.applyStoredSettings) && Run("Apply the backup settings to Noah 4", apply.applyStoredDatabaseSettings))
                && (!CommandLineProperties.Database || Run("Migrate the database to " + DataProperties.TargetDB, () => apply.MigrateDB(apply.getPathToMigrateDB(), DataProperties.TargetDB, folder)))
                && (!CommandLineProperties.ExternalMigration || Run("Copy the Noah 3 database to " + migrationFolder + " and migrate the copy", () =>
                    apply.MigrateExternal(apply.getPathToMigrateDB(), migrationFolder)
                    && apply.MigrateDB(Path.Combine(migrationFolder, Path.GetFileName(apply.getPathToMigrateDB())), DataProperties.TargetDB, folder)))
                && (!CommandLineProperties.Modules || Run("Migrate the modules", apply.MigrateModules)))
                log.Info("Silent migration done");
        }

        /// <summary>
        /// Run one step of the silent migration and log how it went
        /// </summary>
        private static bool Run(string step, Func<bool> run)
        {
            // done starts as false, so a step that throws is logged both with its exception and as
            // failed.
            bool done = false;
            try
            {
                done = run();
            }
            catch (Exception e)
            {
                log.Error(step, e);
            }
            if (done)
                log.Info(step + ": done");
            else
                log.Error(step + ": failed, the silent migration stops");
            return done;
        }
    }
}
