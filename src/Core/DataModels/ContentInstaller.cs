using System;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace GroundSchool.Core.DataModels
{
    /// <summary>Installs a group's learning content (SQL text from the update server) into its content database.</summary>
    public static class ContentInstaller
    {
        /// <summary>
        /// Runs the SQL in one transaction and records the version and the time: over an empty database when replace
        /// (the installed one is swapped only when all went well), else over the installed one as a patch.
        /// </summary>
        public static void Install(Group group, string sql, int version, bool replace)
        {
            var db = group.ContentDbName;
            var target = replace ? db + ".new" : db;
            if (replace)
                File.Delete(target);
            Db.ExecuteScript(target, "CREATE TABLE IF NOT EXISTS info(name TEXT PRIMARY KEY, value TEXT);\n" +
                $"INSERT OR REPLACE INTO info VALUES('version', '{version}'), ('installed', '{DateTime.UtcNow.ToString("o")}');\n" + sql);
            if (replace)
            {
                File.Delete(db);
                File.Move(target, db);
            }
        }

        /// <summary>The installed content version, 0 when not installed.</summary>
        public static int InstalledVersion(Group group) => int.Parse(Info(group, "version") ?? "0", CultureInfo.InvariantCulture);

        internal static bool IsUpToDate(Group group) => Info(group, "uptodate") == "1";

        internal static void SetUpToDate(Group group, bool value)
        {
            if (InstalledVersion(group) > 0)
                Db.Execute(group.ContentDbName, "INSERT OR REPLACE INTO info VALUES('uptodate', @p0)", value ? "1" : "0");
        }

        internal static DateTime? InstalledTime(Group group)
        {
            var time = Info(group, "installed");
            return time == null ? (DateTime?)null : DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        static string Info(Group group, string name)
        {
            if (group == null || !File.Exists(group.ContentDbName))
                return null;
            try
            {
                return Db.Scalar(group.ContentDbName, "SELECT value FROM info WHERE name = @p0", name) as string;
            }
            catch (SqliteException)
            {
                return null;
            }
        }
    }
}
