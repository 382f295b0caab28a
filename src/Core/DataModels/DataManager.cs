using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonLibrary.FileSystem;

namespace GroundSchool.Core.DataModels
{
    /// <summary>
    /// The databases: ApplicationData.db (groups, tests, settings, menu) and, per group, user.db and content.db.
    /// </summary>
    public static class DataManager
    {
        static readonly object sync = new object();
        static Group current;

        internal static string AppDb => Path.Combine(ApplicationData.Instance.DataFolder, "ApplicationData.db");

        /// <summary>The group whose abbreviation the platform keeps, else the first group.</summary>
        internal static Group CurrentGroup
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        var groups = Group.GetList();
                        current = groups.FirstOrDefault(g => g.Abbreviation == ApplicationData.Instance.GroupAbbreviation) ?? groups.FirstOrDefault();
                    }
                    return current;
                }
            }
        }

        internal static string UserDb => CurrentGroup.UserDbName;

        /// <summary>Makes the application database and the user database template from their SQL, and the current group's user database.</summary>
        public static void Connect()
        {
            lock (sync)
            {
                var data = ApplicationData.Instance;
                Make(AppDb, data.GetFullPathInAssetsFolder("ApplicationData.sql"));
                var template = data.GetFullPathInAssetsFolder("user.db");
                Make(template, data.GetFullPathInAssetsFolder("user.sql"));
                current = null;
                if (CurrentGroup != null && !File.Exists(CurrentGroup.UserDbName))
                    DSFile.Copy(template, CurrentGroup.UserDbName, false);
            }
        }

        public static void ResetMemoization()
        {
            lock (sync)
                current = null;
        }

        /// <summary>Rows of the current group's content, none when it is not installed.</summary>
        internal static List<T> QueryContent<T>(string sql, Func<IDataRecord, T> map, params object[] args)
        {
            var db = CurrentGroup?.ContentDbName;
            return db != null && File.Exists(db) ? Db.Query(db, sql, map, args) : new List<T>();
        }

        static void Make(string db, string sql)
        {
            if (File.Exists(db) && File.GetLastWriteTimeUtc(db) >= File.GetLastWriteTimeUtc(sql))
                return;
            File.Delete(db);
            Db.ExecuteScript(db, File.ReadAllText(sql));
        }
    }
}
