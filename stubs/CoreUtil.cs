// Stand-in for CoreUtil, the Noah database copier: copies tables between SQLite files
// (Mono.Data.Sqlite), each table in one transaction, so a stopped table leaves no rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using NoahLegacyDatabaseReader;
using Privevex.Noah.ClientIF;

namespace CoreUtil
{
    public delegate void CopyProgress(int totalpct, string currenttable, int tablepct);

    public class DatabaseCopier
    {
        public event CopyProgress Progress;
        public Func<object, object> CommandHandler;
        public bool Stop;

        public bool CopyTables(string from, string to, List<string> tables)
        {
            for (int t = 0; t < tables.Count; t++)
            {
                try
                {
                    using (SqliteConnection source = DatabaseReader.Open(from), target = DatabaseReader.Open(to))
                    {
                        if (!CopyTable(source, target, tables[t], t, tables.Count))
                            return false;
                    }
                }
                catch (Exception e)
                {
                    CommandHandler(new ControlCommand("1", e.Message, "Migration of table " + tables[t] + " failed"));
                    return false;
                }
            }
            return true;
        }

        private bool CopyTable(SqliteConnection source, SqliteConnection target, string table, int t, int count)
        {
            SqliteCommand schema = new SqliteCommand("SELECT sql FROM sqlite_master WHERE name = @name", source);
            schema.Parameters.AddWithValue("@name", table);
            List<object[]> rows = new List<object[]>();
            using (SqliteDataReader reader = new SqliteCommand("SELECT * FROM \"" + table + "\"", source).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            using (SqliteTransaction transaction = target.BeginTransaction())
            {
                new SqliteCommand(((string)schema.ExecuteScalar()).Replace("CREATE TABLE", "CREATE TABLE IF NOT EXISTS"), target, transaction).ExecuteNonQuery();
                for (int r = 0; r < rows.Count; r++)
                {
                    int tablepct = 100 * r / rows.Count;
                    Progress?.Invoke((100 * t + tablepct) / count, table, tablepct);
                    if (Stop)
                        return false;
                    SqliteCommand insert = new SqliteCommand("INSERT INTO \"" + table + "\" VALUES (" + string.Join(", ", rows[r].Select((value, c) => "@p" + c)) + ")", target, transaction);
                    for (int c = 0; c < rows[r].Length; c++)
                        insert.Parameters.AddWithValue("@p" + c, rows[r][c]);
                    insert.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            Progress?.Invoke(100 * (t + 1) / count, table, 100);
            return true;
        }
    }
}
