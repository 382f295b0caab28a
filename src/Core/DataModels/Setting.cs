/*
 * Exposes app settings computed on each access: flags and URLs are re-read from the app database's
 * settings table, and the rest come from the current group or the application data.
 */
using System;
using System.Collections.Generic;
using GroundSchool.Core.Classes;

namespace GroundSchool.Core.DataModels
{
    public static class Setting
    {
        public static int GroupId => DataManager.CurrentGroup?.Id ?? 0;

        public static string FamilyName => ApplicationData.Instance.FamilyName;

        /// <summary>
        /// A flag is on only when its stored value is the text "1"; a missing row gives null from
        /// Get and so reads as off.
        /// </summary>
        public static bool IsAcsCodesEnabled => Get("IsAcsCodesEnabled") == "1";

        public static bool IsSimilarQuestionsEnabled => Get("IsSimilarQuestionsEnabled") == "1";

        public static bool IsDrivingFamily => Get("IsDrivingFamily") == "1";

        public static bool MoreThanOneGroupPerApp => Group.GetAllIds().Length > 1;

        public static string AllFiguresPdfUrl => Get("AllFiguresPdfUrl");

        /// <summary>Time since the current group's content was installed or updated.</summary>
        public static TimeSpan TimeWithoutUpdate
        {
            get
            {
                var time = ContentInstaller.InstalledTime(DataManager.CurrentGroup);
                // Zero when no install time is recorded.
                return time.HasValue ? DateTime.UtcNow - time.Value : TimeSpan.Zero;
            }
        }

        public static List<MenuItem> MenuItems => Db.Query(DataManager.AppDb, "SELECT title, action, position FROM menu_items ORDER BY position",
            r => new MenuItem { Title = r.Str(0), Action = (MenuAction)r.Int(1), Position = r.Int(2) });

        /// <summary>
        /// The as-cast yields null for a missing row and for any non-text value.
        /// </summary>
        static string Get(string name) => Db.Scalar(DataManager.AppDb, "SELECT value FROM settings WHERE name = @p0", name) as string;
    }
}
