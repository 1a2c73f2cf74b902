/*
 * Runs the migration without a user, for the command line in the comment below. Each part is
 * switched on when its word appears anywhere among the arguments, in any order. The last argument
 * is taken as the target database, and SilentScripts.SilentMigration then runs with these values.
 */
using System;
using System.Linq;
using MigrationLogic;

// Silent migration: Example.exe [gather] [apply] [settings] [database] [modules] [external] <target database>
public static class Program
{
    public static void Main(string[] args)
    {
        CommandLineProperties.SilentMode = true;
        DataProperties.SilentGather = args.Contains("gather");
        DataProperties.SilentApply = args.Contains("apply");
        CommandLineProperties.Settings = args.Contains("settings");
        CommandLineProperties.Database = args.Contains("database");
        CommandLineProperties.Modules = args.Contains("modules");
        CommandLineProperties.ExternalMigration = args.Contains("external");
        // With no arguments, LastOrDefault gives null here.
        DataProperties.TargetDB = args.LastOrDefault();
        SilentScripts.SilentMigration();
    }
}
