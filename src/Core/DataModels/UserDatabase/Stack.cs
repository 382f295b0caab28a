/*
 * Tracks which of stacks 1 to 5 each question sits in, stored as question_id to value rows in the
 * user database's stack table. Reads go through GetNumbers and Number, where a question without a
 * row counts as stack 1. Each write, whether setting or moving, goes through Write, which clamps
 * to the range and saves all rows in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.QuestionFilter;

namespace GroundSchool.Core.DataModels.UserDatabase
{
    public enum MoveFromVariant
    {
        Chapter,
        SelectedChaptersInMenu,
        StackX
    }

    public enum MoveToVariant
    {
        StackX,
        StackOneHigher,
        StackOneLower
    }

    /// <summary>The question's stack (1 to 5; a question never placed is in stack 1).</summary>
    public class Stack
    {
        public const int Lowest = 1, Highest = 5;

        /// <summary>Every stack number, lowest first.</summary>
        public static IEnumerable<int> Numbers => Enumerable.Range(Lowest, Highest - Lowest + 1);

        public int QuestionId { get; set; }

        public int StackNumber { get; set; }

        public static Stack ForQuestionId(int questionId) => new Stack { QuestionId = questionId, StackNumber = Number(GetNumbers(), questionId) };

        public static void SetForQuestionId(int stackNumber, int questionId) => Populate(new[] { questionId }, stackNumber);

        public static void MoveHigher(int questionId) => Move(new[] { questionId }, 1);

        public static void MoveHigher(int[] questionIds) => Move(questionIds, 1);

        public static void MoveLower(int questionId) => Move(new[] { questionId }, -1);

        public static void MoveLower(int[] questionIds) => Move(questionIds, -1);

        /// <summary>
        /// Distinct is needed because ToDictionary throws on a repeated id; the stack number is
        /// clamped later by Write, so 9 is stored as 5.
        /// </summary>
        public static void Populate(int[] questionIds, int stackNumber) => Write(questionIds.Distinct().ToDictionary(id => id, id => stackNumber));

        /// <summary>The questions of the session's test in the stack.</summary>
        public static IEnumerable<Question> QuestionsFor(int stackNumber) => Question.Filter(new StacksCriteria(new[] { stackNumber }));

        /// <summary>Stack number to the count of the session test's questions in it that pass the selection and image options.</summary>
        public static Dictionary<int, int> GetQuestionCountForStacks()
        {
            var pool = Question.Filter(CriteriesHelper.GetCriteriaList(true, false));
            var numbers = GetNumbers();
            // Every stack number gets a key, with 0 for an empty stack; the stack table is read
            // once, not per question.
            return Numbers.ToDictionary(n => n, n => pool.Count(q => Number(numbers, q.Id) == n));
        }

        internal static Dictionary<int, int> GetNumbers() =>
            Db.Query(DataManager.UserDb, "SELECT question_id, value FROM stack", r => new[] { r.Int(0), r.Int(1) }).ToDictionary(r => r[0], r => r[1]);

        internal static int Number(Dictionary<int, int> numbers, int questionId) => numbers.TryGetValue(questionId, out var n) ? n : Lowest;

        static void Move(int[] questionIds, int step)
        {
            var numbers = GetNumbers();
            // Moves from the current number, so a never-placed question moved higher goes from 1
            // to 2.
            Write(questionIds.Distinct().ToDictionary(id => id, id => Number(numbers, id) + step));
        }

        static void Write(Dictionary<int, int> numbers)
        {
            if (numbers.Count == 0)
                return;
            var modified = DateTime.UtcNow.ToString("o");
            Db.ExecuteScript(DataManager.UserDb, string.Concat(numbers.Select(x =>
                $"INSERT OR REPLACE INTO stack(question_id, value, modified) VALUES({x.Key}, {Math.Max(Lowest, Math.Min(Highest, x.Value))}, '{modified}');\n")));
        }
    }
}
