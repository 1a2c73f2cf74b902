// Stand-in for NoahLegacyDatabaseReader, the reader of Noah 3 databases: a database here is a
// SQLite file (Mono.Data.Sqlite) named by its path, where Noah names it by a connection string.
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace NoahLegacyDatabaseReader
{
    public static class DatabaseReader
    {
        public static SqliteConnection Open(string database)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + database);
            connection.Open();
            return connection;
        }

        // The tables in the order they were made; a missing database has none
        public static List<string> GetTables(string database)
        {
            List<string> tables = new List<string>();
            if (!File.Exists(database))
                return tables;
            using (SqliteConnection connection = Open(database))
            using (SqliteDataReader reader = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY rowid", connection).ExecuteReader())
            {
                while (reader.Read())
                    tables.Add(reader.GetString(0));
            }
            return tables;
        }

        public static long CountRows(string database, string table)
        {
            if (!GetTables(database).Contains(table))
                return 0;
            using (SqliteConnection connection = Open(database))
                return (long)new SqliteCommand("SELECT COUNT(*) FROM \"" + table + "\"", connection).ExecuteScalar();
        }
    }
}
