/*
 * Reads tests from the app database through one shared Query, filtered by group or id and sorted
 * by id.
 */
using System.Collections.Generic;
using System.Linq;

namespace GroundSchool.Core.DataModels
{
    public class Test
    {
        public int Id { get; set; }

        public int GroupId { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string FormattedNameAbbreviation => $"{Name} ({Abbreviation})";

        /// <summary>Whether the test is chosen before question selection (the user has not chosen to keep it).</summary>
        public static bool ShouldShowTestSelection => !SessionManager.Current.SelectTestByDefault;

        public static List<Test> GetListByGroupId(int groupId) => Query("WHERE group_id = @p0", groupId);

        public static Test GetById(int id) => Query("WHERE id = @p0", id).FirstOrDefault();

        /// <summary>
        /// The lowest test id of the group, or 0 when the group has no tests.
        /// </summary>
        public static int GetFirstTestId(int groupId) => GetListByGroupId(groupId).FirstOrDefault()?.Id ?? 0;

        static List<Test> Query(string where, int arg) => Db.Query(DataManager.AppDb, "SELECT id, group_id, name, abbreviation FROM tests " + where + " ORDER BY id",
            r => new Test { Id = r.Int(0), GroupId = r.Int(1), Name = r.Str(2), Abbreviation = r.Str(3) }, arg);
    }
}
