/*
 * Keeps per-question flags in user-database tables through FlagTable, which Favorite and Mark each
 * wrap for their own table. Rows are rewritten rather than deleted, each with a UTC modification
 * time, and reads return only questions whose value is 1.
 */
using System;
using System.Linq;

namespace GroundSchool.Core.DataModels.UserDatabase
{
    /// <summary>The user's favourite questions (My Questions).</summary>
    public static class Favorite
    {
        static readonly FlagTable table = new FlagTable("favorite");

        /// <summary>
        /// Question.GetList keeps the ascending id order and drops ids absent from the current
        /// content.
        /// </summary>
        public static Question[] GetQuestionList() => Question.GetList(table.Ids());

        public static bool IsFavorite(int questionId) => table.Ids().Contains(questionId);

        public static void Toggle(int questionId) => table.Toggle(questionId);

        public static void Remove(int[] questionIds) => table.Clear(questionIds);
    }

    /// <summary>The questions the user marked in a quiz.</summary>
    public static class Mark
    {
        static readonly FlagTable table = new FlagTable("mark");

        public static bool IsMarked(int questionId) => table.Ids().Contains(questionId);

        public static void Toggle(int questionId) => table.Toggle(questionId);
    }

    /// <summary>A user-db table of question flags (value 1 set, 0 cleared; rows stay so that clearing can be synchronised).</summary>
    class FlagTable
    {
        readonly string name;

        public FlagTable(string name)
        {
            this.name = name;
        }

        public int[] Ids() => Db.Query(DataManager.UserDb, $"SELECT question_id FROM {name} WHERE value = 1 ORDER BY question_id", r => r.Int(0)).ToArray();

        public void Toggle(int questionId) => Db.Execute(DataManager.UserDb,
            $"INSERT OR REPLACE INTO {name}(question_id, value, modified) VALUES(@p0, 1 - IFNULL((SELECT value FROM {name} WHERE question_id = @p0), 0), @p1)",
            questionId, DateTime.UtcNow.ToString("o"));

        public void Clear(int[] questionIds)
        {
            // An empty array writes nothing; otherwise all ids are cleared in one transaction with
            // the same time.
            if (questionIds.Length > 0)
                Db.ExecuteScript(DataManager.UserDb, string.Concat(questionIds.Select(id =>
                    $"INSERT OR REPLACE INTO {name}(question_id, value, modified) VALUES({id}, 0, '{DateTime.UtcNow:o}');\n")));
        }
    }
}
